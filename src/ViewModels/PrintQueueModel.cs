using System.Printing;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 印刷先の一件（プリンターと、既定・FAX・選択の別）
    /// </summary>
    public class PrintQueueModel
    {
        /// <summary>
        /// プリンター
        /// </summary>
        public PrintQueue PrintQueue { get; set; }

        /// <summary>
        /// 既定のプリンター
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// FAX
        /// </summary>
        public bool IsFax { get; set; }

        /// <summary>
        /// 選ばれている
        /// </summary>
        public bool IsSelected { get; set; }
    }
}

using System.Windows;
using System.Windows.Controls;
using IxbeZo.Custom;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// ツリーに表示するディレクトリー・ファイルの階層
    /// </summary>
    public class Hierarchy : TreeViewItemBase
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public Hierarchy()
        {
            // Created here so the tree builder can add children to any node without a null check.
            this.Children = new System.Collections.ObjectModel.ObservableCollection<Hierarchy>();
        }

        /// <summary>
        /// ディレクトリー名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// パス
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// ディレクトリー判定
        /// </summary>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// 子要素
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Hierarchy> Children { get; set; }
    }
}

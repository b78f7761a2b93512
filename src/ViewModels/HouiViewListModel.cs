/*
 * A plain data holder for one list entry: a path, a name, an anchor position, and a width and
 * height. There is no logic and no change notification, so values set after binding are not pushed
 * to the view.
 */
using IxbeZo.CadLib;
using IxbeZo.Utils;
using IxbeZo.Constants;
using System.Windows;

namespace IxbeZo.ViewModels
{
    public class HouiViewListModel
    {
        #region メンバの宣言

        /// <summary>
        /// フォルダパス
        /// </summary>
        private string path;

        /// <summary>
        /// 品番名
        /// </summary>
        private string name;

        /// <summary>
        /// 設置方法（左上、左中央、左下、中央上、中央、中央下、右上、右中央、右下）
        /// </summary>
        private CadElement.PosType initAnchor;

        /// <summary>
        /// 幅
        /// </summary>
        private double width;

        /// <summary>
        /// 高さ
        /// </summary>
        private double height;
        #endregion

        #region プロパティの宣言
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Uses the CadElement.PosType enum directly, so the nine positions are those of that enum.
        /// </summary>
        public CadElement.PosType InitAnchor
        {
            get { return initAnchor; }
            set { initAnchor = value; }
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }
        #endregion
    }
}

using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Wpf;
using Xceed.Wpf.Toolkit;
using System.Security.Policy;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Web;
using Fluent;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.CadLib;
using IxbeZo.Messages;
using IxbeZo.Views;
using IxbeZo.ViewModels;
using IxbeZo.Custom;
using IxbeZo.Utils;
using NLog;
using System.Xml.Serialization;
using Microsoft.IdentityModel.Tokens;
using System.Security.RightsManagement;
using WaterTrans.TypeLoader;
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace IxbeZo
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {

        /***************************************/
        /*  ショートカットキー */
        /***************************************/

        /// <summary>開く</summary>
        public static readonly ICommand OpenCommand
            = new RoutedCommand("OpenCommand", typeof(MainWindow));
        /// <summary>新規</summary>
        public static readonly ICommand NewCommand
            = new RoutedCommand("NewCommand", typeof(MainWindow));
        /// <summary>上書き保存</summary>
        public static readonly ICommand SaveCommand
            = new RoutedCommand("SaveCommand", typeof(MainWindow));
        /// <summary>印刷</summary>
        public static readonly ICommand PrintCommand
            = new RoutedCommand("PrintCommand", typeof(MainWindow));
        /// <summary>戻る</summary>
        public static readonly ICommand UndoCommand
        = new RoutedCommand("UndoCommand", typeof(MainWindow));
        /// <summary>進む</summary>
        public static readonly ICommand RedoCommand
        = new RoutedCommand("RedoCommand", typeof(MainWindow));
        /// <summary>画像出力</summary>
        public static readonly ICommand ImageOutCommand
        = new RoutedCommand("ImageOutCommand", typeof(MainWindow));
        /// <summary>コピー</summary>
        public static readonly ICommand CopyCommand
        = new RoutedCommand("CopyCommand", typeof(MainWindow));
        /// <summary>全選択</summary>
        public static readonly ICommand AllSelectCommand
        = new RoutedCommand("AllSelectCommand", typeof(MainWindow));
        /// <summary>ペースト</summary>
        public static readonly ICommand PasteCommand
        = new RoutedCommand("PasteCommand", typeof(MainWindow));
        /// <summary>グループ化</summary>
        public static readonly ICommand MakeGroupCommand
        = new RoutedCommand("MakeGroupCommand", typeof(MainWindow));
        /// <summary>グループ解除</summary>
        public static readonly ICommand UnmakeGroupCommand
        = new RoutedCommand("UnmakeGroupCommand", typeof(MainWindow));
        /// <summary>ヘルプ</summary>
        public static readonly ICommand HelpCommand
        = new RoutedCommand("HelpCommand", typeof(MainWindow));

        /// <summary>
        /// Routed commands are static so the window's XAML bindings and key gestures can refer to
        /// them by type.
        /// </summary>
        public static readonly ICommand MostRecentlyUsedListSelectedCommand
        = new RoutedCommand("MostRecentlyUsedListSelectedCommand", typeof(MainWindow));

        /// <summary>
        /// Delete is routed like the edit commands; the handler decides what is removed from the
        /// active drawing.
        /// </summary>
        public static readonly ICommand DelCommand
        = new RoutedCommand("DelCommand", typeof(MainWindow));

        /// <summary> I LOVE U Upload</summary>
        public static readonly ICommand IeloveUploadCommand
        = new RoutedCommand("IeloveUploadCommand", typeof(MainWindow));

        /// <summary>
        /// メインウィンドウタブの操作を呼び出すデリゲート
        /// </summary>
        private delegate void callOperation(CadView cv);

    }
}

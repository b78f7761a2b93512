/*
 * Lets the user pick an image file from a folder tree. The constructor stores the start path and
 * the preselected path in ViewModel, then reads the whole tree from disk recursively, with
 * directories before files at each level. It marks and previews the preselected file and expands
 * the directories on its path. Selecting an item previews it, and sets ViewModel.FullPath only if
 * the file loads as an image. OK, or a double-click on a file, invokes closeDelegate, where the
 * caller reads ViewModel.FullPath, and then closes; Cancel closes without it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxbeZo.Custom;
using IxbeZo.Properties;
using IxbeZo.Utils;
using IxbeZo.ViewModels;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// ImageSelectDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ImageSelectDialog : Window
    {
        public delegate void CloseDelegate(object sender);
        /// <summary>
        /// Invoked by OK and by a double-click on a file, always before Close. Cancel or closing
        /// the window never calls it.
        /// </summary>
        public CloseDelegate closeDelegate;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        /// <param name="startPath"></param>
        /// <param name="selectedPath"></param>
        public ImageSelectDialog(string startPath, string selectedPath)
        {
            InitializeComponent();
            // ViewModelオブジェクトの取得
            ViewModel.StartPath = startPath;
            ViewModel.SelectedPath = selectedPath;
            // Both paths must already be in ViewModel, because Initialize reads StartPath and
            // SelectedPath.
            this.Initialize();
        }

        /// <summary>
        /// ダイアログロード時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // ここでWindowの配置を動的に決める
            if (Owner == null)
                return;
            
            // Positioning is skipped without an owner. An owner that is not a MainWindow (the room
            // style dialog) has no CadView, so the saved position is used.
            var p = CommonUtils.GetWindowPoint((Owner as MainWindow)?.CadView,
                new Point(Settings.Default.Window_ImageSelectDialog_Left, Settings.Default.Window_ImageSelectDialog_Top));
            Left = p.X;
            Top = p.Y;
                
        }

        /// <summary>
        /// ダイアログがクローズする際発生するイベント
        /// ダイアログの場所を記憶
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a Normal window saves its position, so minimized or maximized coordinates are
            // never stored.
            if (this.WindowState == WindowState.Normal)
            {
                Settings.Default.Window_ImageSelectDialog_Left = this.Left;
                Settings.Default.Window_ImageSelectDialog_Top = this.Top;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            // A null parent makes the top-level entries go straight into HierarchyList.
            // Directory.GetDirectories throws if StartPath does not exist.
            GetDirectoryInfo(null, ViewModel.StartPath);

            foreach (var item in ViewModel.HierarchyList)
            {
                // Only top-level items are passed here; SetExpanded descends into children itself.
                SetExpanded(item, ViewModel.SelectedPath);
            }
        }

        /// <summary>
        /// ディレクトリー情報取得
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <param name="path"></param>
        private void GetDirectoryInfo(Hierarchy hierarchy, string path)
        {
            // The tree is read eagerly. Example: start\A\x.png and start\y.png give HierarchyList
            // [A (child x.png), y.png], because each subdirectory is added and fully recursed
            // before the current level's files.
            foreach (var directory in Directory.GetDirectories(path))
            {
                //Hierarchyオブジェクトを作る
                var h = new Hierarchy();
                h.FullPath = directory;
                h.Name = Path.GetFileName(directory);
                h.IsDirectory = true;
                if (hierarchy == null)
                {
                    ViewModel.HierarchyList.Add(h);
                }
                else
                {
                    hierarchy.Children.Add(h);
                }

                GetDirectoryInfo(h, directory);
            }

            foreach (var file in Directory.GetFiles(path))
            {
                // Hierarchyオブジェクトを作る
                var h = new Hierarchy();
                h.FullPath = file;
                h.Name = Path.GetFileName(file);
                h.IsDirectory = false;
                // An exact string comparison, so a path that differs only in case or separator
                // style is not preselected.
                if(ViewModel.SelectedPath != null && h.FullPath != null)
                {
                    if (ViewModel.SelectedPath == h.FullPath)
                    {
                        // SetImage also sets ViewModel.FullPath, so pressing OK without choosing
                        // anything returns the preselected path if it loaded.
                        this.SetImage(h);
                        h.IsSelected = true;
                    }
                }
                if (hierarchy == null)
                {
                    ViewModel.HierarchyList.Add(h);
                }
                else
                {
                    hierarchy.Children.Add(h);
                }
            }
        }

        /// <summary>
        /// 起動ディレクトリーの設定
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <param name="selectedPath"></param>
        private void SetExpanded(Hierarchy hierarchy, string selectedPath)
        {
            // Without a preselected path, nothing is expanded.
            if(selectedPath == null)
            {
                return;
            }

            // ひとつめのはディレクトリ情報取得
            if (hierarchy.IsDirectory && selectedPath.Contains(hierarchy.FullPath))
            {
                // This is a substring test, so any directory whose path text appears inside the
                // selected path is expanded.
                hierarchy.IsExpanded = true;
            }

            // ひとつめの子ディレクトリ情報取得
            foreach (var item in hierarchy.Children)
            {
                if (item.IsDirectory && selectedPath.Contains(item.FullPath))
                {
                    item.IsExpanded = true;
                    // Recursion continues only into matching directories. The child is expanded
                    // here, and again without further effect at the start of the recursive call.
                    this.SetExpanded(item, selectedPath);
                }
            }
        }

        /// <summary>
        /// TreeViewの選択が変更された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The path box shows FullPath only when it has an extension, so extensionless folders
            // leave it blank. SetImage then decides the preview and FullPath.
            var h = (Hierarchy)((TreeView)sender).SelectedItem;

            // 画像の場合はパスを表示する（XAMLの方でコンバーターが使われている）
            this.TextSelectPath.Text = Path.HasExtension(h.FullPath) ? h.FullPath : "";

            // プレビューイメージ表示
            this.SetImage(h);
        }

        /// <summary>
        /// TreeViewのアイテムがダブルクリックされた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var h = (Hierarchy)((TreeView)sender).SelectedItem;

            // nullチェックや、ディレクトリチェック
            if (h == null || h.IsDirectory)
            {
                return;
            }
            // A double-click on any file acts like OK, even if the file failed to load and
            // FullPath is therefore null.
            closeDelegate?.Invoke(this);
            Close();
        }

        /// <summary>
        /// 選ばれたファイルの画像をプレビューに表示させる.
        /// </summary>
        /// <param name="hierarchy"></param>
        private void SetImage(Hierarchy hierarchy)
        {
            // Directories fail File.Exists, so highlighting a folder clears both the preview and
            // the chosen path.
            if (!File.Exists(hierarchy.FullPath))
            {
                ViewModel.PreviewImage = null;
                ViewModel.FullPath = null;
                return;
            }
            // Any load failure is swallowed; PreviewImage and FullPath are then cleared.
            try
            {
                // プレビューに表示するイメージを作る.
                ViewModel.PreviewImage = ImageUtils.CreateBitmapImage(hierarchy.FullPath);
                // FullPath is assigned only after the bitmap has been created, so it never names a
                // file that failed to load.
                ViewModel.FullPath = hierarchy.FullPath;
                

            }
            catch (Exception)
            {
                ViewModel.PreviewImage = null;
                ViewModel.FullPath = null;
            }
        }

        /// <summary>
        /// [Cancel]ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// [OK]ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            closeDelegate?.Invoke(this);
            Close();
        }
    }
}

/*
 * A user control and its view model let the user switch a room texture on or off and pick a
 * texture image. The caller loads the current values with setTextureData and passes a callback.
 * After that, every real change of IsHeyaTexture or HeyaImageFullPath invokes the callback with
 * the view model. The texture button opens ImageSelectDialog on the data directory's texture
 * folder, and the dialog's close callback writes the chosen path back into the view model, which
 * in turn notifies the caller.
 */
using IxbeZo.Constants;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Dialog;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxbeZo.Custom
{
    public class HeyaTexControllerViewModel : ViewModelBase
    {

        // テクスチャーを扱うときはTrue、扱わないときはFalse
        public bool IsInput { get; set; }

        // CheckBoxTextureが押されているとき
        private bool isHeyaTexture;
        public bool IsHeyaTexture
        {
            get
            {
                return isHeyaTexture;
            }
            set
            {
                // Assigning the value it already holds returns early, so neither PropertyChanged
                // nor the callback fires.
                if (isHeyaTexture == value)
                {
                    return;
                }
                isHeyaTexture = value;
                RaisePropertyChanged(nameof(IsHeyaTexture));
                changeWallTextureDelegate?.Invoke(this);
            }
        }


        //テクスチャBtnで指定した画像のフルパス
        private string heyaImageFullPath;
        public string HeyaImageFullPath
        {
            get
            {
                return heyaImageFullPath;
            }
            set
            {
                if (heyaImageFullPath == value)
                {
                    return;
                }
                heyaImageFullPath = value;
                RaisePropertyChanged(nameof(HeyaImageFullPath));
                changeWallTextureDelegate?.Invoke(this);
            }
        }


        // 呼び出し側で定義
        public ChangeWallTextureDelegate changeWallTextureDelegate = null;

        #region -----<< デリゲート >>-----

        public delegate void ChangeWallTextureDelegate(HeyaTexControllerViewModel vm);

        #endregion


    }



    /// <summary>
    /// 部屋のテクスチャーを操作するのに使用するUserControl
    /// </summary>
    public partial class HeyaTexController : UserControl
    {

        // テクスチャーを扱うときはTrue、扱わないときはFalse
        public bool isInput { get; set; }


        public HeyaTexController()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // isInput is copied to the view model only on Loaded, so a value set after that is not
            // copied until the next Loaded.
            ViewModel.IsInput = this.isInput;
        }

        // 画面表示の前に、オブジェクトの情報を取り込む(呼び出し元で使用)
        public void setTextureData(bool isTexture, string path, HeyaTexControllerViewModel.ChangeWallTextureDelegate changeWallTexture)
        {
            // The callback is cleared while the loaded values are assigned, so the caller is not
            // notified of its own data. It is installed again as the last step.
            this.ViewModel.changeWallTextureDelegate = null;
            // path is relative to the data directory; null is kept as null instead of being
            // combined.
            string pathFull = path == null ? null : Path.Combine(CommonUtils.GetDataDirectoryPath(), path);
            // 値を入れるときに発火してしまうので、発火しないように入れる
            this.ViewModel.HeyaImageFullPath = pathFull;
            this.ViewModel.IsHeyaTexture = isTexture;
            this.ViewModel.changeWallTextureDelegate = changeWallTexture;
        }

        private void TextureButton_Click(object sender, RoutedEventArgs e)
        {
            // テクスチャーがONの時のみ動かす
            if (!this.CheckBoxTexture.IsChecked.Value) return;

            string folderPath = Path.Combine(CommonUtils.GetDataDirectoryPath(), CommonConst.TEXTURE_FOLDER);
            if (!Directory.Exists(folderPath))
            {
                MessageBox.Show("テクスチャーのフォルダが見つかりませんでした。", "エラー", MessageBoxButton.OK,
                   MessageBoxImage.Error);
                return;
            }
            // The dialog is opened modally and receives the current full path.
            var dialog = new ImageSelectDialog(folderPath, this.ViewModel.HeyaImageFullPath);
            dialog.closeDelegate = ImageSelectDialog_Closed;
            dialog.Owner = null;
            dialog.ShowDialog();
        }

        /// <summary>
        /// 画像選択ダイアログが閉じられたときの動作
        /// </summary>
        private void ImageSelectDialog_Closed(object sender)
        {
            // sender is the dialog itself. Assigning its FullPath goes through the setter, so the
            // caller's callback runs only when the path differs.
            var vm = sender as ImageSelectDialog;
            // ViewModel側に入力された値を保持する
            this.ViewModel.HeyaImageFullPath = vm.ViewModel.FullPath;
        }
    }
}

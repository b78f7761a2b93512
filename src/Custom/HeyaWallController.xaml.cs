/*
 * A user control with one radio button per KabeType lets the user choose a wall style, and the
 * choice is mirrored into HeyaWallControllerViewModel.WallType. setWallData checks the button for
 * the given type while the caller's callback is detached. That check runs the Checked handler and
 * updates WallType without notifying anyone. The callback is then attached, so later choices by
 * the user reach the caller.
 */
using IxbeZo.Constants;
using IxbeZo.ViewModels;
using IxbeZo.Views.Dialog;
using IxbeZo.Views.Info;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxbeZo.Custom
{
    public class HeyaWallControllerViewModel : ViewModelBase
    {

        // テクスチャーを扱うときはTrue、扱わないときはFalse
        public bool IsInput;

        // 分割線のRadioBox
        private KabeType wallType;
        public KabeType WallType
        {
            get
            {
                return wallType;
            }
            set
            {
                // Equal values return early, so checking the current type again does not call the
                // callback.
                if (value == wallType) return;
                wallType = value;
                RaisePropertyChanged(nameof(WallType));
                changeWallTypeDelegate?.Invoke(this);
            }
        }

        // 呼び出し側で定義
        public ChangeWallTypeDelegate changeWallTypeDelegate = null;


        #region -----<< デリゲート >>-----

        public delegate void ChangeWallTypeDelegate(HeyaWallControllerViewModel vm);

        #endregion
    }


    /// <summary>
    /// 分割線を操作するのに使用するUserControl
    /// </summary>
    public partial class HeyaWallController : UserControl
    {
        // テクスチャーを扱うときはTrue、扱わないときはFalse
        public bool isInput { get; set; }

        public HeyaWallController()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInput = this.isInput;
        }

        // 画面表示の前に、オブジェクトの情報を取り込む(呼び出し元で使用)
        public void setWallData(KabeType wall, HeyaWallControllerViewModel.ChangeWallTypeDelegate changeWallType)
        {
            this.ViewModel.changeWallTypeDelegate = null;
            // A value outside these four cases checks no button and leaves WallType as it was.
            switch (wall)
            {
                case KabeType.Kabe:
                    this.Wall.IsChecked = true;
                    break;
                case KabeType.Tesuri:
                    this.WallTesuri.IsChecked = true;
                    break;
                case KabeType.None:
                    this.WallNon.IsChecked = true;
                    break;
                case KabeType.Dash:
                    this.WallDash.IsChecked = true;
                    break;
            }
            this.ViewModel.changeWallTypeDelegate = changeWallType;
        }

        private void WallTypeRadio_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.IsChecked.Value)
            {
                // Each radio button's Tag must hold a KabeType, since it is unboxed directly. The
                // handler acts only on the button that became checked.
                ViewModel.WallType = (KabeType)rb.Tag;
            }
        }
    }
}

/*
 * Holds the state of the stair arrow option, read once from the saved user setting when
 * constructed: Kaidan_arrow equal to 1 means checked, and any other value means unchecked. The
 * property notifies only on a real change. Nothing here writes it back to the setting.
 */
using IxbeZo.Data.Storage;
using System.Windows;

namespace IxbeZo.ViewModels
{
    public class KaidanSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// 昇り(↑)をクリックしたか
        /// </summary>
        private bool isCheckedArrow;

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KaidanSettingViewModel()
        {
            Initialize();
        }

        #endregion Constructor

        #region Private Method

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // UserSetting must already be loaded when this view model is created, because it is
            // read without a null check.
            var setting = SettingsStorage.Instance.UserSetting;
            // Example: a stored value of 1 gives true, while 0 or 2 gives false.
            IsCheckedArrow = setting.Kaidan_arrow == 1;
        }
        #endregion Private Method

        #region プロパティの宣言

        public bool IsCheckedArrow
        {
            get
            {
                return isCheckedArrow;
            }
            set
            {
                if (value == isCheckedArrow) return;
                isCheckedArrow = value;
                RaisePropertyChanged("IsCheckedArrow");
            }
        }
        #endregion プロパティの宣言
    }
}

/*
 * Holds the cloud user name typed into a dialog and raises a change notification only when the
 * assigned value differs from the stored one.
 */
namespace IxbeZo.ViewModels.Dialog
{
    /// <summary>
    /// クラウドのユーザー名入力ダイアログのビューモデル
    /// </summary>
    public class CloudUserNameDialogViewModel : ViewModelBase
    {
        private string cloudName;

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string CloudName
        {
            get { return cloudName; }
            set
            {
                if (cloudName == value) return;
                cloudName = value;
                RaisePropertyChanged();
            }
        }
    }
}

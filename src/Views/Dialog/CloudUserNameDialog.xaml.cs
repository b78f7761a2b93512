using System.Windows;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// CloudUserNameDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CloudUserNameDialog : Window
    {
        public CloudUserNameDialog()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog が true を返し、呼び出し元が ViewModel.CloudName を読む
            DialogResult = true;
        }
    }
}

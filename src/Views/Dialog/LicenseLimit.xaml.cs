/*
 * Modal notice with a single button that closes it, making ShowDialog return true.
 */
using System.Windows;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// LicenseLimit.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseLimit : Window
    {
        public LicenseLimit()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting this closes the window and requires it to have been opened with ShowDialog.
            DialogResult = true;
        }
    }
}

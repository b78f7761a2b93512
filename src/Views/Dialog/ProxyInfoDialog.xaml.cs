/*
 * Loads the proxy settings from the registry into the dialog's controls when the window is built.
 * On OK, it checks the input and, if the check passes, writes the values back to the registry and
 * closes the window.
 */
using IxbeZo.Http;
using System.Windows;

namespace IxbeZo.Views.Dialog
{
    public partial class ProxyInfoDialog : Window
    {
        public ProxyInfoDialog()
        {
            InitializeComponent();
            // This runs after InitializeComponent because the named controls are only created
            // there.
            Initialize();
        }

        void Initialize()
        {
            bool useproxy;
            bool useAuth;
            string url;
            string acc;
            string pass;
            ProxyServer.GetFromRegistry(out useproxy, out url, out useAuth, out acc, out pass);

            cbUseProxy.IsChecked = useproxy;
            tbUrl.Text = url;
            cbUseAuth.IsChecked = useAuth;
            tbAcc.Text = acc;
            pbPass.Password = pass;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (InputCheck())
            {
                ProxyServer.SetToRegistry(cbUseProxy.IsChecked.Value, tbUrl.Text
                    , cbUseAuth.IsChecked.Value, tbAcc.Text, pbPass.Password);

                Close();
            }
            else
            {
                // The dialog stays open on failure, so the user can correct the entries and press
                // OK again.
                MessageBox.Show("入力情報に誤りがあります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private bool InputCheck()
        {
            // With authentication checked, the URL, account and password are all required, even
            // when the proxy box is unchecked. Without authentication, only the URL is needed, and
            // only when the proxy is used.
            if (cbUseAuth.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(tbUrl.Text) || string.IsNullOrEmpty(tbAcc.Text) || string.IsNullOrEmpty(pbPass.Password))
                {
                    return false;
                }
            }
            else
            {
                if (cbUseProxy.IsChecked.Value && string.IsNullOrEmpty(tbUrl.Text))
                {
                    return false;
                }
            }

            return true;
        }
    }
}

/*
 * Window that shows the text of the bundled License.txt resource and places itself just below the
 * owner's open-source-license button. Loading reads the resource and positions the window. If the
 * read fails, a message box reports the error and the window still opens with no text. Closing in
 * the normal state stores both position and size to settings.
 */
using System;
using System.Windows;
using IxbeZo.Utils;
using System.IO;
using IxbeZo.Properties;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// OpenSourceLicenseDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenSourceLicenseDialog : Window
    {
        public OpenSourceLicenseDialog()
        {
            this.InitializeComponent();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri("./Resources/Setting/License.txt", UriKind.Relative);

            // ライセンスの読み込み
            try
            {
                // Reads the text through the application's resource API, and the using block
                // disposes the reader once the whole text is read.
                using (StreamReader reader = new StreamReader(Application.GetResourceStream(uri).Stream))
                {
                    this.TextBlockLicense.Text = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ファイルの読み込みに失敗しました。\n" + ex, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // オーナーのOpenSourceLicenseButtonを基準に、画面を表示する
            MainWindow mainWindow = this.Owner as MainWindow;
            Point p = CommonUtils.GetWindowPoint(mainWindow.OpenSourceLicenseButton, new Point(Settings.Default.Window_OpenSourceLicenseDialog_Left, Settings.Default.Window_OpenSourceLicenseDialog_Top));
            // Only Top is moved, to 30 units below the computed point, and Left is not changed
            // here.
            this.Top = p.Y + 30;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                Settings.Default.Window_OpenSourceLicenseDialog_Left = this.Left;
                Settings.Default.Window_OpenSourceLicenseDialog_Top = this.Top;
                Settings.Default.Window_OpenSourceLicenseDialog_Height = this.Height;
                Settings.Default.Window_OpenSourceLicenseDialog_Width = this.Width;
                Settings.Default.Save();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

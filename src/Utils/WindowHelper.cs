/*
 * Shows one window of type T, or brings the first open T window to the front instead of opening
 * another one.
 */
using System.Linq;
using System.Windows;

namespace IxbeZo.Utils
{
    /// <summary>
    /// ウィンドウの表示や開閉に関するユーティリティクラス
    /// </summary>
    public class WindowHelper
    {
        /// <summary>
        /// 指定のウィンドウを表示。指定したウィンドウが既に立ち上がっていた場合、そのウィンドウを前面にもってくる
        /// </summary>
        public static void ShowWindow<T>(Window parentWindow) where T : Window ,new()
        {
            if (Application.Current.Windows.OfType<T>().Any())
            {
                var w = (Window)Application.Current.Windows.OfType<T>().FirstOrDefault();
                w?.Activate();
            }
            else
            {
                // Setting Owner keeps the new window above parentWindow and closes it together
                // with that window.
                var w = new T {Owner = parentWindow};
                w.Show();
            }
        }
    }
}

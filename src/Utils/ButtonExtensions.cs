/*
 * Simulates a press by invoking ButtonBase's non-public OnClick through reflection, so the same
 * handling as a real click runs.
 */
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace IxbeZo.Utils
{
    public static class ButtonExtensions
    {
        /// <summary>
        /// ボタンを押したことにする。押したときと同じOnClickを通すので、トグルは状態が変わり
        /// (ラジオボタンはオン)、Clickイベントとコマンドが起きる。使用不可のボタンでも起きる。
        /// </summary>
        public static void PerformClick(this ButtonBase button)
        {
            typeof(ButtonBase).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, null);
        }
    }
}

/*
 * Code-behind only loads the XAML layout; the control holds no logic of its own.
 */
using System.Windows.Controls;

namespace IxbeZo.Views
{
    /// <summary>
    /// 下絵タブの操作説明
    /// </summary>
    public partial class CommandEx : UserControl
    {
        public CommandEx()
        {
            InitializeComponent();
        }
    }
}

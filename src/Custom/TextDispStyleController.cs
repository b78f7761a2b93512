/*
 * Code-behind for a user control whose only logic is loading its XAML layout.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Custom
{
    /// <summary>
    /// TextDispStyleController.xaml の相互作用ロジック
    /// </summary>
    public partial class TextDispStyleController : UserControl
    {
        public TextDispStyleController()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a panel whose constructor only loads its markup and sets the title "寸法".
 */
using System.Windows.Controls;

namespace IxbeZo.Views
{
	/// <summary>
	/// SunpouUserControl.xaml の相互作用ロジック
	/// </summary>
	public partial class SunpouUserControl: UserControl
	{
		public string Title { get; set; }

		public SunpouUserControl() {
			this.InitializeComponent();
		    Title = "寸法";
		}
	}
}

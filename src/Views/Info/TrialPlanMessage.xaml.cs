/*
 * A modal message window whose button closes it with DialogResult true; setting that needs
 * ShowDialog.
 */
using System.Windows;

namespace IxbeZo.Views.Info
{
	/// <summary>
	/// TrialPlanMessage.xaml の相互作用ロジック
	/// </summary>
	public partial class TrialPlanMessage : Window
	{
		public TrialPlanMessage()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}

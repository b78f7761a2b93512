/*
 * Code-behind for a panel titled "文字", shared through one instance built on first use; the
 * constructor sets the title through Initialize, which can be called again to restore it.
 */
using System.Windows.Controls;

namespace IxbeZo.Views
{
	/// <summary>
	/// StringUserControl.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class StringUserControl: UserControl
	{
        private static StringUserControl instance = new StringUserControl();
        public static StringUserControl Instance { get { return instance; } }


        public string Title { get; set; }

		public StringUserControl() {
			InitializeComponent();
			this.Initialize();
		}

		public void Initialize() {
			this.Title = "文字";
		}
	}
}

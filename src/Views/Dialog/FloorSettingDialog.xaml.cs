/*
 * Shows one check box per floor in ViewModel.FloorLists and writes the ticks back into each
 * FloorList's Available field on OK. The dialog closes with DialogResult true only if the storey
 * plan check passes.
 */
using System.Windows;
using System.Windows.Controls;
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.ViewModels;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// FloorSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class FloorSettingDialog : Window
    {
        /// <summary>
        /// 階の一覧. 呼び出し側が FloorLists を入れ、OK で選んだ階の Available を1にする
        /// </summary>
        public FloorSettingDialogViewModel ViewModel { get; } = new FloorSettingDialogViewModel();

        public FloorSettingDialog()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (FloorList f in ViewModel.FloorLists)
            {
                // Tag keeps the FloorList so OK can write back to the same object; Available 1
                // means ticked.
                FloorPanel.Children.Add(new CheckBox { Content = CadDoc.FloorName(f.Seq), IsChecked = f.Available == 1, Tag = f, Margin = new Thickness(0, 2, 0, 2) });
            }
        }

        /// <summary>
        /// OK ボタンクリックでの処理. プランで使えない階を選んでいれば閉じない
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Every child of FloorPanel is cast to CheckBox, so the panel must hold only the boxes
            // added on load.
            foreach (CheckBox cb in FloorPanel.Children)
            {
                ((FloorList)cb.Tag).Available = cb.IsChecked == true ? 1 : 0;
            }
            // Available is written before this check, so a failed check leaves the changed values
            // in the FloorList objects while the dialog stays open.
            if (!AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.storey, ViewModel))
            {
                return;
            }
            this.DialogResult = true;
        }
    }
}

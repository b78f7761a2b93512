/*
 * Floor handling for CadView: a dialog chooses which configured floors the drawing uses, a toggle
 * button per floor is built in FloorScrollViewer, and changeFloor switches the displayed floor.
 * The dialog path ends in changeFloor or makeFloorButtons, so the button bar is rebuilt after each
 * change.
 */
namespace IxbeZo.CadLib
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using IxbeZo.Data;
    using IxbeZo.Data.Storage;
    using IxbeZo.Views.Dialog;

    /// <summary>
    /// CadView.xaml の相互作用ロジック
    /// </summary>
    public partial class CadView : UserControl
    {
        /// <summary>
        /// 階設定ボタン. 設定の階から使う階を選ばせ(図面にある階が選んである)、図面の階にする
        /// </summary>
        private void FloorSettingButton_Click(object sender, RoutedEventArgs e)
        {
            if (cad == null || SettingsStorage.Instance.UserFloorList == null)
            {
                return;
            }
            FloorSettingDialog dialog = new FloorSettingDialog { Owner = Window.GetWindow(this) };
            // Only floors marked available in the settings are offered; each is preset to 1 when
            // the drawing already has a floor with that Seq.
            dialog.ViewModel.FloorLists = new ObservableCollection<FloorList>(SettingsStorage.Instance.UserFloorList
                .Where(x => x.Available == 1)
                .Select(x => new FloorList { Seq = x.Seq, Available = cad.Floors.Any(f => f.floorSeq == x.Seq) ? 1 : 0 }));
            // Cancelling, or deselecting every floor, leaves the drawing unchanged.
            if (dialog.ShowDialog() != true || !dialog.ViewModel.FloorLists.Any(x => x.Available == 1))
            {
                return;
            }
            // 使わない階に図面があれば消してよいか確かめる
            if (dialog.ViewModel.FloorLists.Any(x => x.Available == 0 && cad.Floors.Any(f => f.floorSeq == x.Seq && f.items.Count > 0))
                && MessageBox.Show("使わない階の図面を削除します。よろしいですか？", "階設定", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            // The displayed figure is remembered because setFloors may replace it; if so,
            // changeFloor does the full switch, otherwise only the buttons are rebuilt.
            CadFigure current = cad.Figure;
            cad.setFloors(dialog.ViewModel.FloorLists);
            if (cad.Figure != current)
            {
                changeFloor(cad.Figure);
            }
            else
            {
                makeFloorButtons();
            }
        }

        /// <summary>
        /// 階のボタンを作る. 使う階(備品・敷地の図面を除く)に1つずつ、表示中の階は押した状態、プランで使えない階は押せない
        /// </summary>
        public void makeFloorButtons()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (CadFigure fig in cad.Floors)
            {
                ToggleButton button = new ToggleButton { Content = fig.name, Padding = new Thickness(6, 0, 6, 0), IsChecked = fig == cad.Figure, IsEnabled = fig.isActive };
                // Each iteration's fig is a separate variable, so each button switches to its own
                // floor.
                button.Click += (s, e) => changeFloor(fig);
                panel.Children.Add(button);
            }
            FloorScrollViewer.Content = panel;
        }

        /// <summary>
        /// 表示する階を切り替える. 選択を解除して、その階の図面全体を表示する
        /// </summary>
        public void changeFloor(CadFigure fig)
        {
            // 前の階の要素を扱うサブ操作(部屋分割・角丸めなど)は終える
            if (isSpecialOp())
            {
                // Sub-operations tied to the old floor end first; the current operation is then
                // told of the switch while cad.Figure is still the old floor.
                selectOp();
                selectCallBack?.Invoke();
            }
            if (CurOp is INotifyPreFloorChange notify)
            {
                notify.preFloorChange(fig);
            }
            // The old floor is deselected before it is replaced; buttons, fit, drawing and state
            // callback are then refreshed.
            cad.Figure.deselect();
            cad.Figure = fig;
            makeFloorButtons();
            showFit();
            redraw();
            selectCheck();
            changeStateCallback?.Invoke();
        }
    }
}

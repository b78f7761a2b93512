/*
 * Code-behind for the bihin list dialog: two list boxes hold shown and hidden items, the buttons
 * pass the selected item to the view model, and OK saves and closes.
 */
using System.Windows;
using System.Windows.Controls;
using IxbeZo.Data;
using IxbeZo.ViewModels;

namespace IxbeZo.Views.Dialog
{
    /// <summary>
    /// 備品一覧のダイアログです. 備品の表示・非表示を切り替え、追加した備品を削除する. OK で書き込む
    /// </summary>
    public partial class BihinDialog : Window
    {
        public BihinDialogViewModel ViewModel { get; } = new BihinDialogViewModel();

        public BihinDialog()
        {
            this.InitializeComponent();
            // XAML bindings resolve against the same view model instance that the handlers call.
            this.DataContext = ViewModel;
        }

        /// <summary>
        /// どちらかのリストで選んだ備品を、削除の対象にする（選ぶのは二つのリストで一つだけ）
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only additions act: the UnselectAll below makes the other list raise this handler
            // with removals only, which this check ignores.
            if (e.AddedItems.Count > 0)
            {
                (sender == ListBoxVisible ? ListBoxHidden : ListBoxVisible).UnselectAll();
                // Only the first added item is taken as the delete target.
                ViewModel.SelectedItem = (BihinList)e.AddedItems[0];
            }
        }

        /// <summary>
        /// [非表示]クリック. 表示する備品で選んだものを表示しない
        /// </summary>
        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetVisibility(ListBoxVisible.SelectedItem as BihinList, false);
        }

        /// <summary>
        /// [表示]クリック. 表示しない備品で選んだものを表示する
        /// </summary>
        private void ButtonShow_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetVisibility(ListBoxHidden.SelectedItem as BihinList, true);
        }

        /// <summary>
        /// [削除]クリック
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Delete();
        }

        /// <summary>
        /// OK ボタンクリックでの処理. 失敗しても書き込めた分で一覧を作り直すよう閉じる
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.Save())
            {
                MessageBox.Show("データーベースの登録に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true after
            // success and failure alike.
            this.DialogResult = true;
        }
    }
}

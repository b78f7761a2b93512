/*
 * A single shared panel for removing walls. It lists four removal types alongside input-method
 * radio buttons, stores each choice in ViewModel, and raises the static selectChanged event after
 * every change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;

namespace IxbeZo.Views
{
    /// <summary>
    /// KabeDeleteUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class KabeDeleteUserControl : UserControl
    {
        public string Title { get; set; }

        public delegate void formSelectHandler(object sender);
        /// <summary>
        /// 入力方法・壁消しの種類が変わったときの通知（全インスタンス共通）
        /// </summary>
        public static event formSelectHandler selectChanged;

        /// <summary>
        /// パネルは一つだけで、最初に作っておく
        /// </summary>
        private static KabeDeleteUserControl instance = new KabeDeleteUserControl();

        private KabeDeleteUserControl()
        {
            this.InitializeComponent();

            this.Title = "壁消去";

            // 壁消しの種類の一覧
            int seq = 0;
            // Seq counts up from 0 in this order, so 壁削除 gets 0 and 下がり壁 gets 3.
            foreach (var item in new[] {
                new { Name = "壁削除", Type = KabeDeleteType.KabeDelete },
                new { Name = "完全開口", Type = KabeDeleteType.KanzenKaikou },
                new { Name = "区切開口", Type = KabeDeleteType.KurinukiKaikou },
                new { Name = "下がり壁", Type = KabeDeleteType.SagariKaikou },
            })
            {
                this.ViewModel.KabeDeleteList.Add(new KabeDeleteListModel() { Name = item.Name, Type = item.Type, Seq = seq++ });
            }
            // Starts with the first entry selected so a removal type is chosen from the outset.
            this.KabeDeleteListBox.SelectedIndex = 0;
        }

        public static KabeDeleteUserControl Instance
        {
            get { return KabeDeleteUserControl.instance; }
        }

        private void InputRadio_Click(object sender, RoutedEventArgs e)
        {
            // Each radio button's Tag must hold a KabeDeleteInputType value.
            this.ViewModel.InputType = (KabeDeleteInputType)((RadioButton)sender).Tag;
            selectChanged?.Invoke(sender);
        }

        private void KabeDeleteListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as cast gives null when nothing is selected, and then nothing is stored or
            // raised.
            KabeDeleteListModel model = this.KabeDeleteListBox.SelectedItem as KabeDeleteListModel;
            if (model == null) return;

            // Model and DeleteType are set before the event is raised, so listeners read the new
            // values.
            this.ViewModel.Model = model;
            this.ViewModel.DeleteType = model.Type;
            selectChanged?.Invoke(sender);
        }
    }
}

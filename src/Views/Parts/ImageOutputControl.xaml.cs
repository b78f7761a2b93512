/*
 * Backstage panel that shows the view model's file format, floor style and effect as checked radio
 * buttons, each button carrying its value in Tag. Clicking a button first sets the value on the
 * view model, so the plan check is given a view model that already holds the new value. If the
 * plan refuses it, the previous value is put back and its button checked again.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// 画像出力の設定（バックステージ）
    /// </summary>
    public partial class ImageOutputControl : UserControl
    {
        public ImageOutputControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckRadio(FileFormatPanel, ViewModel.FileFormat);
            CheckRadio(FloorStylePanel, ViewModel.FloorStyle);
            CheckRadio(EffectTypePanel, ViewModel.EffectType);
        }

        /// <summary>
        /// 値をTagに持つラジオボタンを選択状態にする
        /// </summary>
        private static void CheckRadio(Panel panel, object value)
        {
            // Tag.Equals compares by value, so a boxed enum in Tag matches only the same enum type
            // and value. A button with a null Tag throws here, and when nothing matches, every
            // button is left as it is.
            RadioButton radio = panel.Children.OfType<RadioButton>().FirstOrDefault(x => x.Tag.Equals(value));
            if (radio != null)
            {
                radio.IsChecked = true;
            }
        }

        private void FileFormatRadio_Click(object sender, RoutedEventArgs e)
        {
            ImageType before = ViewModel.FileFormat;
            ViewModel.FileFormat = (ImageType)((RadioButton)sender).Tag;
            // 契約でSVGを使えないときは元に戻す
            if (!AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.svg, ViewModel))
            {
                ViewModel.FileFormat = before;
                // The clicked button is already checked at this point, so the previous one has to
                // be checked again to undo the change on screen.
                CheckRadio(FileFormatPanel, before);
            }
        }

        private void FloorStyleRadio_Click(object sender, RoutedEventArgs e)
        {
            HeyaStyleType before = ViewModel.FloorStyle;
            ViewModel.FloorStyle = (HeyaStyleType)((RadioButton)sender).Tag;
            // 契約でグラデーションを使えないときは元に戻す
            if (!AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.gradation, ViewModel))
            {
                ViewModel.FloorStyle = before;
                CheckRadio(FloorStylePanel, before);
            }
        }

        private void EffectTypeRadio_Click(object sender, RoutedEventArgs e)
        {
            ImageEffectType before = ViewModel.EffectType;
            ViewModel.EffectType = (ImageEffectType)((RadioButton)sender).Tag;
            // 契約でコンテを使えないときは元に戻す
            if (!AppStorage.Instance.Plan.CheckPlan(Plan.CheckType.pencil, ViewModel))
            {
                ViewModel.EffectType = before;
                CheckRadio(EffectTypePanel, before);
            }
        }
    }
}

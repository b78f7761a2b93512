/*
 * Subclasses the WPF ribbon application menu so that, once its template is applied, the third
 * column of the grid holding the auxiliary pane sizes to its content.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Markup;

namespace IxbeZo.Custom
{
    public class CustomRibbonApplicationMenu : RibbonApplicationMenu
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // アプリケーションメニュー（ミニ）の列に自動サイズ調整を適応
            ((Grid)((Border)((ContentPresenter)GetTemplateChild("PART_AuxiliaryPaneContentPresenter")).Parent).Parent).ColumnDefinitions[2].Width = GridLength.Auto;
        }
    }
}

/*
 * Shows a room's anchor position as a three-by-three grid of radio buttons and keeps it in step
 * with the view model in both directions. A click sets PosType, and any PosType change or
 * SetViewPosType call comes back through setView to tick the matching button.
 */
using IxbeZo.CadLib;
using static IxbeZo.CadLib.CadElement;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Custom
{
    /// <summary>
    /// PosTypeController.xaml の相互作用ロジック
    /// </summary>
    public partial class PosTypeController : UserControl
    {

        public PosTypeController()
        {
            InitializeComponent();
            // Subscribing here makes every PosType assignment, including those from this control's
            // own clicks, reselect a button.
            ViewModel.posTypeChangeForView += setView;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // The Tag must parse as an integer; it is cast straight to PosType.
            ViewModel.PosType = (PosType)Int32.Parse(rb.Tag.ToString());
        }

        /// <summary>
        /// Values outside the nine positions fall back to ticking the top-left button.
        /// </summary>
        private void setView(PosType pt)
        {
            switch (pt)
            {
                case PosType.left_top:
                    tl.IsChecked = true;
                    break;
                case PosType.center_top:
                    tc.IsChecked = true;
                    break;
                case PosType.right_top:
                    tr.IsChecked = true;
                    break;
                case PosType.left_center:
                    ml.IsChecked = true;
                    break;
                case PosType.center_center:
                    mc.IsChecked = true;
                    break;
                case PosType.right_center:
                    mr.IsChecked = true;
                    break;
                case PosType.left_bottom:
                    bl.IsChecked = true;
                    break;
                case PosType.center_bottom:
                    bc.IsChecked = true;
                    break;
                case PosType.right_bottom:
                    br.IsChecked = true;
                    break;
                default:
                    tl.IsChecked = true;
                    break;
            }
        }
    }
}

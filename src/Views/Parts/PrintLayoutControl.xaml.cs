/*
 * Draws a scaled outline of the page the chosen printer will use, with the printer's name, the
 * paper size in millimetres and the orientation. ShowLayout runs whenever PrintModel is set or the
 * control is resized. It starts by hiding the outline and clearing the text, so a missing printer
 * or paper size leaves only what could be shown up to that point.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using IxbeZo.ViewModels;

namespace IxbeZo.Views.Parts
{
    /// <summary>
    /// 印刷する用紙の表示（バックステージ）
    /// </summary>
    public partial class PrintLayoutControl : UserControl
    {
        private PrintQueueModel printModel;

        /// <summary>
        /// 印刷先のプリンター. 変えるとその用紙の大きさと向きを表示する
        /// </summary>
        public PrintQueueModel PrintModel
        {
            get { return printModel; }
            set
            {
                printModel = value;
                ShowLayout();
            }
        }

        public PrintLayoutControl()
        {
            InitializeComponent();
        }

        private void PrintLayoutControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ShowLayout();
        }

        /// <summary>
        /// プリンターの用紙を表示の大きさに合わせて描く
        /// </summary>
        private void ShowLayout()
        {
            Paper.Visibility = Visibility.Collapsed;
            TextPaper.Text = "";
            if (printModel?.PrintQueue == null) return;

            PrintTicket ticket = printModel.PrintQueue.UserPrintTicket;
            PageMediaSize size = ticket.PageMediaSize;
            TextPaper.Text = printModel.PrintQueue.FullName;
            if (size == null || !size.Width.HasValue || !size.Height.HasValue) return;

            // 用紙の大きさは1/96インチ単位
            double w = size.Width.Value;
            double h = size.Height.Value;
            bool landscape = ticket.PageOrientation == PageOrientation.Landscape || ticket.PageOrientation == PageOrientation.ReverseLandscape;
            if (landscape)
            {
                // For landscape, width and height are swapped so that w is the width of the page
                // as it is seen.
                double t = w;
                w = h;
                h = t;
            }
            // Example: A4 portrait is about 793.7×1122.5 units, and x/96*25.4 rounds these to
            // 210×297mm.
            TextPaper.Text += string.Format("  {0}×{1}mm {2}", Math.Round(w / 96 * 25.4), Math.Round(h / 96 * 25.4), landscape ? "横" : "縦");

            // After 32 is taken from the width and 56 from the height, r is the largest scale at
            // which both sides fit. A control too small for this gives r ≤ 0, and the outline
            // stays hidden.
            double r = Math.Min((ActualWidth - 32) / w, (ActualHeight - 56) / h);
            if (r <= 0) return;
            Paper.Width = w * r;
            Paper.Height = h * r;
            Paper.Visibility = Visibility.Visible;
        }
    }
}

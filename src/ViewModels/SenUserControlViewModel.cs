/*
 * Keeps the line panel's current input kind, color, width and dash pattern, starting as a plain
 * line in black, 10 wide and solid; each setter stores the value and raises a change notification
 * only when it differs from the current one.
 */
using IxbeZo.Views.Info;
using System.Windows.Media;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 線パネルの状態（入力の種類と線の色・太さ・線種）
    /// </summary>
    public class SenUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 入力種類
        /// </summary>
        private LineInputType inputType = LineInputType.Sen;

        /// <summary>
        /// 色
        /// </summary>
        private Color lineColor = Colors.Black;

        /// <summary>
        /// 太さ
        /// </summary>
        private double lineWidth = 10;

        /// <summary>
        /// 線種（CadDrawAttr.selectedPenDashの番号、0は実線）
        /// </summary>
        private int lineDash;

        public LineInputType InputType
        {
            get { return inputType; }
            set
            {
                if (inputType == value) return;
                inputType = value;
                RaisePropertyChanged();
            }
        }

        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                // Color equality compares channel values, so assigning a new Color with the same
                // channels counts as no change and raises nothing.
                if (lineColor == value) return;
                lineColor = value;
                RaisePropertyChanged();
            }
        }

        public double LineWidth
        {
            get { return lineWidth; }
            set
            {
                // Width is compared exactly as a double, so 10 and 10.0000001 count as different
                // and the second assignment still notifies.
                if (lineWidth == value) return;
                lineWidth = value;
                RaisePropertyChanged();
            }
        }

        public int LineDash
        {
            get { return lineDash; }
            set
            {
                if (lineDash == value) return;
                lineDash = value;
                RaisePropertyChanged();
            }
        }
    }
}

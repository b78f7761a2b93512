/*
 * Holds the settings of a guide-line command as bindable properties, each of which raises a change
 * notification when set. Sepalate takes a division count as text and derives the read-only
 * ActualAngle from it, so both are announced together. Stride and Angle clamp incoming values into
 * range instead of rejecting them.
 */
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Windows;

namespace IxbeZo.CadLib
{
    public class GuidLineCmdViewModel : ViewModelBase
    {
        public GuidCmdMode Mode { get; set; }

        private bool isCoreLine;
        public bool IsCoreLine
        {
            get { return isCoreLine; }
            set
            {
                isCoreLine = value;
                RaisePropertyChanged(nameof(IsCoreLine));
            }
        }

        /// <summary>
        /// Division count kept as text, where "∞" stands for no division and goes with an
        /// ActualAngle of 0.
        /// </summary>
        private string sepalate = "∞";
        public string Sepalate
        {
            get { return sepalate; }
            set
            {
                // When parsing fails, sepa is left at 0, so the check below also lands in the "∞"
                // branch.
                if (!int.TryParse(value, out var sepa))
                {
                    sepalate = "∞";
                    actualAngle = 0;
                }

                // For example, "7" gives 360 / 7 = 51.43, truncated to 51; "500" is clamped to
                // "360" with 1; "0" or "-3" become "∞" with 0.
                if (sepa <= 0)
                {
                    sepalate = "∞";
                    actualAngle = 0;
                }
                else if (sepa > 360)
                {
                    sepalate = "360";
                    actualAngle = 1;
                }
                else
                {
                    sepalate = value;
                    actualAngle = (int)(360d / sepa);
                }

                // ActualAngle has no setter, so its change has to be announced from here.
                RaisePropertyChanged(nameof(Sepalate));
                RaisePropertyChanged(nameof(ActualAngle));
            }
        }

        private int actualAngle;

        public int ActualAngle { get { return actualAngle; } }

        /// <summary>
        /// Defaults to 1000; negative values are stored as 0 rather than refused.
        /// </summary>
        private int stride = 1000;
        public int Stride
        {
            get { return stride; }
            set
            {
                if (value < 0)
                {
                    stride = 0;
                }
                else
                {
                    stride = value;
                }
                RaisePropertyChanged(nameof(Stride));
            }
        }

        private int angle;
        public int Angle
        {
            get { return angle; }
            set
            {
                // Clamped into 0 to 360 inclusive, so -10 becomes 0 and 400 becomes 360.
                if (value < 0)
                {
                    angle = 0;
                }
                else if (value > 360)
                {
                    angle = 360;
                }
                else
                {
                    angle = value;
                }
                RaisePropertyChanged(nameof(Angle));
            }
        }

    }

}

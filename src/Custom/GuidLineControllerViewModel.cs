/*
 * View model for the guide-line panel: it holds the stride, angle and core-line settings and
 * exposes delegate fields that the panel's code-behind invokes for its button clicks and mode
 * changes. Stride, Angle and IsCoreLine raise PropertyChanged only when the value really changes,
 * while IsCheckedStride and IsCheckedAngle are plain stored values with no notification. Mode
 * instead reports each assignment through setViewSelect.
 */
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Windows.Controls;

namespace IxbeZo.Custom
{
    public class GuidLineControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// IsCheckedStride starts true and IsCheckedAngle false; neither setter notifies bindings.
        /// </summary>
        private bool isCheckedStride = true;
        public bool IsCheckedStride { get => isCheckedStride; set => isCheckedStride = value; }

        private bool isCheckedAngle;
        public bool IsCheckedAngle { get => isCheckedAngle; set => isCheckedAngle = value; }

        public delegate void KabeGuidButtonClick(Button btn);
        public KabeGuidButtonClick kabeGuidButtonClick;
        public delegate void AllDeleteButtonClick(Button btn);
        public AllDeleteButtonClick allDeleteButtonClick;

        /// <summary>
        /// ガイド線のモード変更
        /// </summary>
        public delegate void ChangeModeGuidLine(GuidCmdMode mode);
        public ChangeModeGuidLine changeModeGuidLine;

        public delegate void SetViewSelect(GuidCmdMode mode);
        public SetViewSelect setViewSelect;

        private GuidCmdMode mode = GuidCmdMode.draw;
        public GuidCmdMode Mode
        {
            get { return this.mode; }
            set
            {
                // setViewSelect runs before the field is stored, so a handler reading Mode still
                // sees the old value; it runs even when the value is unchanged, and no
                // PropertyChanged is raised for Mode.
                this.setViewSelect?.Invoke(value);

                this.mode = value;
            }
        }

        private bool isCoreLine = true;
        public bool IsCoreLine
        {
            get { return isCoreLine; }
            set
            {
                if (value == this.isCoreLine) return;
                this.isCoreLine = value;
                this.RaisePropertyChanged("IsCoreLine");
            }
        }

        private int stride = 1000;
        public int Stride
        {
            get { return this.stride; }
            set
            {
                if (value == this.stride) return;
                this.stride = value;
                this.RaisePropertyChanged("Stride");
            }
        }

        private int angle = 45;
        public int Angle
        {
            get { return this.angle; }
            set
            {
                if (value == this.angle) return;
                this.angle = value;
                this.RaisePropertyChanged("Angle");
            }
        }
    }
}

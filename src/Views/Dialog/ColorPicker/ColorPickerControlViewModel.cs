/*
 * Holds the color picker's state (color, opacity step and gradation style) and raises
 * PropertyChanged through ViewModelBase only when a value actually changes. Defaults are black,
 * opacity 10 (fully opaque) and no gradation.
 */
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Windows.Media;

namespace IxbeZo.Views.Dialog.ColorPicker
{
    /// <summary>
    /// 色選択の状態（色、透明度、グラデーション）
    /// </summary>
    public class ColorPickerControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 選択中の色
        /// </summary>
        private Color currentColor = Colors.Black;

        /// <summary>
        /// 不透明の割合（1～10、10で不透明）
        /// </summary>
        private int ratioOfTransparent = 10;

        /// <summary>
        /// グラデーションの種類
        /// </summary>
        private GradationStyleType grdStyle = GradationStyleType.Non;

        public Color CurrentColor
        {
            get { return currentColor; }
            set
            {
                // An assignment of the current value returns early, so bindings are not notified
                // for no-op sets; the other two setters do the same.
                if (currentColor == value) return;
                currentColor = value;
                RaisePropertyChanged();
            }
        }

        public int RatioOfTransparent
        {
            get { return ratioOfTransparent; }
            set
            {
                // The setter stores any integer as given; the 1–10 range is not checked here.
                if (ratioOfTransparent == value) return;
                ratioOfTransparent = value;
                RaisePropertyChanged();
            }
        }

        public GradationStyleType GrdStyle
        {
            get { return grdStyle; }
            set
            {
                if (grdStyle == value) return;
                grdStyle = value;
                RaisePropertyChanged();
            }
        }
    }
}

/*
 * Provides a size editor whose view model keeps a width and height for an item, optionally linked
 * by a locked aspect ratio. The control's SetBihinSize loads the sizes as absolute values without
 * firing the change callback, then enables both inputs. User edits go through the property
 * setters, which notify the view and then call bihinSizeChanged.
 */
using Fluent;
using IxbeZo.Properties;
using IxbeZo.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Custom
{
    public partial class BihinSizeController : UserControl
    {
        public BihinSizeController()
        {
            this.InitializeComponent();
        }

        public void SetBihinSize(double width, double height)
        {
            // Negative sizes are mirrored to positive, so (-300, 200) becomes (300, 200).
            this.ViewModel.SetBihinSize(width >= 0 ? width : -width, height >= 0 ? height : -height);
            this.BihinHeight.IsEnabled = true;
            this.BihinWidth.IsEnabled = true;
        }

        public void UnSetBihinSize()
        {
            this.BihinHeight.IsEnabled = false;
            this.BihinWidth.IsEnabled = false;
        }
    }

    public class BihinSizeControllerViewModel : IxbeZo.ViewModels.ViewModelBase
    {
        public delegate void BihinSizeChanged(BihinSizeControllerViewModel vm);
        public BihinSizeChanged bihinSizeChanged = null;

        private bool lockAR = false;

        public void SetBihinSize(double width, double height)
        {
            // The fields are written directly, so neither the aspect-ratio adjustment nor
            // bihinSizeChanged runs; only the view is refreshed.
            this.widthOfBihin = width;
            this.heightOfBihin = height;
            RaisePropertyChanged("HeightOfBihin");
            RaisePropertyChanged("WidthOfBihin");
        }

        #region プロパティ変更通知

        private double widthOfBihin = 1000;
        private double heightOfBihin = 1000;

        public double WidthOfBihin
        {
            get
            {
                return this.widthOfBihin;
            }
            set
            {
                if (this.lockAR == true)
                {
                    // The other side is scaled by the old ratio before the new value is stored:
                    // with 1000 by 500 and width set to 2000, height becomes 500 / 1000 * 2000 =
                    // 1000. A stored width of 0 gives infinity or NaN instead of throwing.
                    this.heightOfBihin = this.heightOfBihin /  this.widthOfBihin * value;
                    RaisePropertyChanged("HeightOfBihin");
                }
                this.widthOfBihin = value;
                RaisePropertyChanged("WidthOfBihin");
                this.bihinSizeChanged?.Invoke(this);

            }
        }

        public double HeightOfBihin
        {
            get
            {
                return this.heightOfBihin;
            }
            set
            {
                if (this.lockAR == true)
                {
                    this.widthOfBihin = this.widthOfBihin / this.heightOfBihin * value;
                    RaisePropertyChanged("WidthOfBihin");
                }

                this.heightOfBihin = value;
                RaisePropertyChanged("HeightOfBihin");
                this.bihinSizeChanged?.Invoke(this);
            }
        }

        public bool LockAR
        {
            get { return this.lockAR; }
            set
            {
                this.lockAR = value;
                RaisePropertyChanged("LockAR");
            }
        }

        #endregion プロパティ変更通知

        public BihinSizeControllerViewModel()
        {
        }
    }
}

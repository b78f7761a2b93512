/*
 * View model for the room floor panel, holding hatching style, hatching colour, fill colour,
 * gradation and opacity. Each of these setters ignores an unchanged value, otherwise stores it,
 * raises PropertyChanged under its name and then passes the whole view model to
 * changeFloorDelegate if one is set, so one handler sees every edit. Both brushes start as
 * transparent solid brushes.
 */
namespace IxbeZo.Custom
{
    using System.Windows.Media;
    using IxbeZo.ViewModels;
    using IxbeZo.Views.Info;

    public class HeyaFloorControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// Public field set from the panel's isInput on load; it raises no notification.
        /// </summary>
        public bool IsInput;

        public delegate void ChangeFloorDelegate(HeyaFloorControllerViewModel vm);
        public ChangeFloorDelegate changeFloorDelegate;

        private Brush heyaFloorFillColor = new SolidColorBrush() { Color = Colors.Transparent };
        private Brush heyaFloorStyleColor = new SolidColorBrush() { Color = Colors.Transparent };
        public Brush HeyaFloorStyleColor
        {
            get
            {
                return heyaFloorStyleColor;
            }
            set
            {
                // Brushes compare by reference, so a new brush of the same colour still counts as
                // a change.
                if (value == this.heyaFloorStyleColor) return;

                this.heyaFloorStyleColor = value;
                this.RaisePropertyChanged("HeyaFloorStyleColor");
                changeFloorDelegate?.Invoke(this);
            }
        }

        private HatchingStyleType floorStyle;
        public HatchingStyleType HeyaFloorStyle
        {
            get
            {
                return this.floorStyle;
            }
            set
            {
                if (value == this.floorStyle) return;
                this.floorStyle = value;
                this.RaisePropertyChanged("HeyaFloorStyle");
                changeFloorDelegate?.Invoke(this);
            }
        }

        public Brush HeyaFloorFillColor
        {
            get
            {
                return heyaFloorFillColor;
            }
            set
            {
                if (value == this.heyaFloorFillColor) return;

                this.heyaFloorFillColor = value;
                this.RaisePropertyChanged("HeyaFloorFillColor");
                changeFloorDelegate?.Invoke(this);
            }
        }
        private GradationStyleType heyaFloorGradStyle;
        public GradationStyleType HeyaFloorGradStyle
        {
            get
            {
                return this.heyaFloorGradStyle;
            }
            set
            {
                if (value == this.heyaFloorGradStyle) return;
                this.heyaFloorGradStyle = value;
                this.RaisePropertyChanged("HeyaFloorGradStyle");
                changeFloorDelegate?.Invoke(this);
            }
        }
        private double heyaColorOpacity;
        public double HeyaColorOpacity
        {
            get
            {
                return this.heyaColorOpacity;
            }
            set
            {
                // Exact double comparison, so a value that differs only by rounding still counts
                // as a change.
                if (value == this.heyaColorOpacity) return;
                this.heyaColorOpacity = value;
                // Raised under the property's own name so a binding to HeyaColorOpacity is
                // refreshed by this notification.
                this.RaisePropertyChanged("HeyaColorOpacity");
                changeFloorDelegate?.Invoke(this);
            }
        }

        /// <summary>
        /// Separate field not kept in step by the HeyaColorOpacity setter; SetFloorData copies the
        /// opacity into it when loading a floor.
        /// </summary>
        public double _HeyaColorOpacity;
    }
}

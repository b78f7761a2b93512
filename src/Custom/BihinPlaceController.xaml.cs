/*
 * Hosts a user control that forwards hyperlink clicks to delegates the caller assigns, and a view
 * model holding the flip flags for a placed item. On load the control reads its Tag as the input
 * mode and, in maintenance mode, shows the add link. The view model raises change notification for
 * each flip flag and calls flipBihinDelegate so the owner can react. SetViewHorizontalCheckBox
 * updates the horizontal flag without that callback.
 */
using Fluent;
using IxbeZo.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.Custom
{
    public partial class BihinPlaceController : UserControl
    {
        public delegate void HyperlinkClick(object obj);
        public HyperlinkClick hyperlinkClick = null;

        public delegate void HyperlinkAddBihinClick(object obj);
        public HyperlinkAddBihinClick hyperlinkAddBihinClick = null;


        public BihinPlaceController()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Tag must hold text that bool.Parse accepts, such as "True" or "false"; any other
            // text throws a FormatException while loading.
            this.ViewModel.IsInput = bool.Parse(this.Tag.ToString());

            if (App.menteMode)
            {
                this.AddBihin.Visibility = Visibility.Visible;
            }
        }

        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element is passed on unchanged, and nothing happens when no handler is
            // assigned.
            this.hyperlinkClick?.Invoke(sender as object);
        }

        private void Hyperlink_AddBihin(object sender, RoutedEventArgs e)
        {
            this.hyperlinkAddBihinClick?.Invoke(sender as object);
        }

    }

    public class BihinPlaceControllerViewModel : IxbeZo.ViewModels.ViewModelBase
    {
        public delegate void FlipBihin(BihinPlaceControllerViewModel vm);
        private bool flipHorizontal;
        private bool flipVertical;

        public FlipBihin flipBihinDelegate = null;

        public bool IsInput { get; set; }


        public bool FlipHorizontal
        {
            get
            {
                return this.flipHorizontal;
            }
            set
            {
                if (value == this.flipHorizontal)
                {
                    return;
                }

                this.flipHorizontal = value;
                RaisePropertyChanged("FlipHorizontal");
                // flg is false only inside SetViewHorizontalCheckBox, so the view still gets the
                // notification but the owner is not called back.
                if (flg)
                {
                    this.flipBihinDelegate?.Invoke(this);
                }

            }
        }

        public bool FlipVertical
        {
            get
            {
                return this.flipVertical;
            }
            set
            {
                if (value == this.flipVertical)
                {
                    return;
                }
                this.flipVertical = value;
                RaisePropertyChanged("FlipVertical");
                this.flipBihinDelegate?.Invoke(this);
            }
        }

        private bool flg = true;
        public void SetViewHorizontalCheckBox(bool isFH)
        {
            this.flg = false;
            this.FlipHorizontal = isFH;
            this.flg = true;
        }



        public BihinPlaceControllerViewModel()
        {
        }
    }
}

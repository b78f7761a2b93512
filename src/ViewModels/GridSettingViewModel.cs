/*
 * Exposes the grid colors and the guide-line flag from the stored user setting as bindable brushes
 * and a bool. The constructor fills them from SettingsStorage when a setting exists. Otherwise the
 * brushes stay null and UseGuidLine stays false until SetColor is called with a Setting. Each
 * setter raises its notification on every assignment, even for an equal value.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.Constants;
    using IxbeZo.Data;
    using IxbeZo.Data.Storage;
    using IxbeZo.Utils;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class GridSettingViewModel : ViewModelBase
    {
        private Brush lineColor;
        private Brush partingLineColor;
        private Brush backgroundColor;
        private Brush centerColor;
        private bool useGuidLine;

        public GridSettingViewModel()
        {
            var setting = SettingsStorage.Instance.UserSetting;

            // With no stored setting the properties are left unset, rather than filled from a new
            // Setting.
            if (setting == null)
                return;

            SetColor(setting);
        }

        public Brush LineColor
        {
            get { return this.lineColor; }
            set
            {
                this.lineColor = value;
                this.RaisePropertyChanged("LineColor");
            }
        }

        public Brush PartingLineColor
        {
            get { return this.partingLineColor; }
            set
            {
                this.partingLineColor = value;
                this.RaisePropertyChanged("PartingLineColor");
            }
        }

        public Brush BackgroundColor
        {
            get { return this.backgroundColor; }
            set
            {
                this.backgroundColor = value;
                this.RaisePropertyChanged("BackgroundColor");
            }
        }

        public Brush CenterColor
        {
            get { return this.centerColor; }
            set
            {
                this.centerColor = value;
                this.RaisePropertyChanged("CenterColor");
            }
        }

        public bool UseGuidLine
        {
            get { return this.useGuidLine; }
            set
            {
                this.useGuidLine = value;
                this.RaisePropertyChanged("UseGuidLine");
            }
        }

        /// <summary>
        /// Can be called again to reload the colors; every property goes through its setter, so the
        /// view refreshes each one.
        /// </summary>
        public void SetColor(Setting setting)
        {
            LineColor = CommonUtils.GetBrush(setting.Grid_line_color);
            PartingLineColor = CommonUtils.GetBrush(setting.Grid_parting_line_color);
            BackgroundColor = CommonUtils.GetBrush(setting.Grid_background_color);
            CenterColor = CommonUtils.GetBrush(setting.Grid_center_color);
            // Only a stored value of exactly 1 turns guide lines on; 0, 2 or any other value turns
            // them off.
            UseGuidLine = setting.Use_guidline == 1 ? true : false;
        }
    }
}

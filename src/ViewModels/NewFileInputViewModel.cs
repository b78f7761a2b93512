/*
 * Holds the two choices for a new drawing, the room fill style and the pitch, seeded once from the
 * user's saved settings and exposed as properties that notify bound views only when a value
 * actually changes.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 新規作成の入力（部屋の塗り方とピッチ）
    /// </summary>
    public class NewFileInputViewModel : ViewModelBase
    {
        private HeyaStyleType heyaStyle;
        private int pitchSize;

        /// <summary>
        /// 利用者の部屋設定から始める
        /// </summary>
        public NewFileInputViewModel()
        {
            Setting setting = SettingsStorage.Instance.UserSetting;
            // With no saved settings both fields keep their defaults: the enum value 0 and a pitch
            // of 0.
            if (setting == null)
            {
                return;
            }
            // The stored number is cast straight to the enum, so it selects whichever member has
            // that same numeric value.
            heyaStyle = (HeyaStyleType)setting.Room_floor_style;
            pitchSize = setting.Room_pitch;
        }

        /// <summary>
        /// 部屋の塗り方
        /// </summary>
        public HeyaStyleType HeyaStyle
        {
            get { return heyaStyle; }
            set
            {
                if (heyaStyle == value) return;
                heyaStyle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ピッチ
        /// </summary>
        public int PitchSize
        {
            get { return pitchSize; }
            set
            {
                if (pitchSize == value) return;
                pitchSize = value;
                RaisePropertyChanged();
            }
        }
    }
}

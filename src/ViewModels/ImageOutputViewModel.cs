/*
 * Holds the image export choices shown to the user, seeded once from the stored user image
 * setting. The constructor copies the setting's numeric fields into typed fields without raising
 * notifications, and afterwards each property notifies only on a real change. Nothing here writes
 * values back to storage.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Views.Info;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 画像出力の設定（大きさ、形式、床の表示、効果）
    /// </summary>
    public class ImageOutputViewModel : ViewModelBase
    {
        private int sizeValue;
        private bool isCheckedFloorPattern;
        private bool isCheckedTatami;
        private HeyaStyleType floorStyle;
        private ImageType fileFormat;
        private ImageEffectType effectType;

        /// <summary>
        /// 利用者の画像出力設定から始める
        /// </summary>
        public ImageOutputViewModel()
        {
            SettingImage setting = SettingsStorage.Instance.UserSettingImage;
            // With no stored setting, every field keeps its default: size 0, both checkboxes
            // false, and each enum at the value 0.
            if (setting == null)
            {
                return;
            }
            sizeValue = setting.Size_value;
            // Enum casts don't check the number, so a stored value with no matching member becomes
            // an unnamed enum value.
            fileFormat = (ImageType)setting.File_format;
            // Only exactly 1 counts as checked; 0, 2 or any other number reads as false.
            isCheckedFloorPattern = setting.Floor_pattern == 1;
            isCheckedTatami = setting.Floor_tatami == 1;
            floorStyle = (HeyaStyleType)setting.Floor_style;
            effectType = (ImageEffectType)setting.Effect_style;
        }

        /// <summary>
        /// 大きさ
        /// </summary>
        public int SizeValue
        {
            get { return sizeValue; }
            set
            {
                // Setting the current value returns early, so assigning 800 twice in a row
                // notifies once.
                if (sizeValue == value) return;
                sizeValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 床の模様を出す
        /// </summary>
        public bool IsCheckedFloorPattern
        {
            get { return isCheckedFloorPattern; }
            set
            {
                if (isCheckedFloorPattern == value) return;
                isCheckedFloorPattern = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 畳を出す
        /// </summary>
        public bool IsCheckedTatami
        {
            get { return isCheckedTatami; }
            set
            {
                if (isCheckedTatami == value) return;
                isCheckedTatami = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 床の塗り方
        /// </summary>
        public HeyaStyleType FloorStyle
        {
            get { return floorStyle; }
            set
            {
                // FloorStyle holds its own HeyaStyleType, separate from
                // MainWindowViewModel.StyleType.
                if (floorStyle == value) return;
                floorStyle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ファイル形式
        /// </summary>
        public ImageType FileFormat
        {
            get { return fileFormat; }
            set
            {
                if (fileFormat == value) return;
                fileFormat = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 効果
        /// </summary>
        public ImageEffectType EffectType
        {
            get { return effectType; }
            set
            {
                if (effectType == value) return;
                effectType = value;
                RaisePropertyChanged();
            }
        }
    }
}

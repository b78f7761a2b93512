/*
 * Loads room display options from the stored user setting, together with the list of room-list
 * names, into bindable properties: the chosen room list, name size, unit, wall color, floor style,
 * floor pattern, tatami and pitch. The constructor does this through Initialize. Each setter skips
 * an equal value and otherwise raises a change notification. Values are read once, and nothing
 * here writes them back to the setting.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.Data;
    using IxbeZo.Data.Storage;
    using IxbeZo.Views.Info;
    using System;
    using System.Collections.Generic;

    public class HeyaSettingViewModel : ViewModelBase
    {
        private RoomListName roomListName;
        private bool size;
        private HeyaUnitType unit;
        private string wallColor;
        private HeyaStyleType floorStyle;
        private bool isCheckedFloor;
        private bool isCheckedTatami;
        private List<RoomListName> roomListNames;
        private int pitchSize;

        /// <summary>
        /// Everything is loaded at construction, so a new instance reflects the stored setting as
        /// it is at that moment.
        /// </summary>
        public HeyaSettingViewModel()
        {
            Initialize();
        }

        public RoomListName RoomListName
        {
            get
            {
                return this.roomListName;
            }
            set
            {
                if (this.roomListName == value)
                {
                    return;
                }

                this.roomListName = value;
                this.RaisePropertyChanged();
            }
        }

        public bool Size
        {
            get
            {
                return this.size;
            }
            set
            {
                if (this.size == value)
                {
                    return;
                }

                this.size = value;
                this.RaisePropertyChanged();
                Console.WriteLine(this.size);
            }
        }

        public HeyaUnitType Unit
        {
            get { return this.unit; }
            set
            {
                if (this.unit == value)
                {
                    return;
                }

                this.unit = value;
                this.RaisePropertyChanged();
            }
        }

        public string WallColor
        {
            get { return this.wallColor; }
            set
            {
                if (this.wallColor == value)
                {
                    return;
                }
                this.wallColor = value;
                this.RaisePropertyChanged();
            }
        }

        public HeyaStyleType FloorStyle
        {
            get { return this.floorStyle; }
            set
            {
                if (this.floorStyle == value)
                {
                    return;
                }

                this.floorStyle = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsCheckedFloor
        {
            get { return this.isCheckedFloor; }
            set
            {
                if (this.isCheckedFloor == value)
                {
                    return;
                }
                this.isCheckedFloor = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsCheckedTatami
        {
            get { return this.isCheckedTatami; }
            set
            {
                if (this.isCheckedTatami == value)
                {
                    return;
                }
                this.isCheckedTatami = value;
                this.RaisePropertyChanged();
            }
        }

        public List<RoomListName> RoomListNames
        {
            get
            {
                return this.roomListNames;
            }
            set
            {
                if (this.roomListNames == value)
                {
                    return;
                }

                this.roomListNames = value;
                this.RaisePropertyChanged();
            }
        }

        public int PitchSize
        {
            get { return this.pitchSize; }
            set
            {
                if (this.pitchSize == value)
                {
                    return;
                }

                this.pitchSize = value;
                RaisePropertyChanged();
            }
        }

        public void Initialize()
        {
            var setting = SettingsStorage.Instance.UserSetting;
            var roomlistname = SettingsStorage.Instance.UserRoomListName;

            // Returns early when either the setting or the room-list names are missing, which
            // leaves every property at its default, including a null RoomListName and
            // RoomListNames.
            if (setting == null || roomlistname == null)
                return;

            var seq = setting.Room_list_seq;

            // Picks the first name whose List_seq equals the stored Room_list_seq; with seq 3 and
            // entries numbered 1, 3, 3, the first entry numbered 3 is chosen. With no match
            // RoomListName stays null, but RoomListNames is still filled below.
            foreach (var e in roomlistname)
            {
                if (e.List_seq == seq)
                {
                    this.RoomListName = e;
                    break;
                }
            }
            // Size is true only for a stored 1, and the same rule holds for IsCheckedFloor below;
            // a value such as 2 gives false.
            this.Size = setting.Room_name_size == 1 ? true : false;
            this.Unit = (HeyaUnitType)setting.Room_unit;
            // WallColor keeps the stored string as it is, without converting it.
            this.WallColor = setting.Room_kabe_color;
            this.FloorStyle = (HeyaStyleType)setting.Room_floor_style;
            this.IsCheckedTatami = setting.Room_tatami == 0 ? false : true;
            // RoomListNames receives the storage list itself, so when a match was found,
            // RoomListName is one of its elements.
            this.RoomListNames = roomlistname;
            this.PitchSize = setting.Room_pitch;
            this.IsCheckedFloor = setting.Room_floor_pattern == 1 ? true : false;
            this.IsCheckedTatami = setting.Room_tatami == 1 ? true : false;
        }
    }
}

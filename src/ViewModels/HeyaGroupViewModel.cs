/*
 * Edits one room at a time. SelectedRoom holds the room, and Color, FloorColor, FloorStyle,
 * IsTexture, ImageFullPass, WallType, RoomNameStyle and GroupID read and write its fields
 * directly, converting the stored ints to colors, enums and bools. With no room selected, each
 * getter returns a fixed fallback and each setter does nothing. Assigning SelectedRoom pushes the
 * new room's values back through those setters so bound controls are notified, and then notifies
 * WallType and SelectedRoom. Edits change the RoomList object in place.
 */
namespace IxbeZo.ViewModels
{
    using IxbeZo.Constants;
    using IxbeZo.Data;
    using IxbeZo.Data.Storage;
    using IxbeZo.Utils;
    using IxbeZo.Views.Info;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media;

    public class HeyaGroupViewModel : ViewModelBase
    {
        private RoomListName roomListName;
        private List<RoomListName> roomListNames;
        private List<RoomList> roomList;
        private List<RoomGroupList> roomGroupList;
        private List<RoomList> viewList;
        private RoomList selectedRoom;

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

        public List<RoomList> RoomList
        {
            get
            {
                return this.roomList;
            }
            set
            {
                if (this.roomList == value)
                {
                    return;
                }

                this.roomList = value;
                this.RaisePropertyChanged();
            }
        }

        public List<RoomGroupList> RoomGroupList
        {
            get
            {
                return this.roomGroupList;
            }
            set
            {
                if (this.roomGroupList == value)
                {
                    return;
                }

                this.roomGroupList = value;
                this.RaisePropertyChanged();
            }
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

        public List<RoomList> ViewList
        {
            get { return this.viewList; }
            set
            {
                if (this.viewList == value)
                {
                    return;
                }

                this.viewList = value;
                this.RaisePropertyChanged();
            }
        }

        public RoomList SelectedRoom
        {
            get { return this.selectedRoom; }
            set
            {
                if (this.selectedRoom == value)
                {
                    return;
                }

                // The field is set before the branch below, because every setter the branch calls
                // checks SelectedRoom and writes into the room now held.
                this.selectedRoom = value;

                if(value == null)
                {
                    // Here selectedRoom is already null, so each of these setters returns at its
                    // check. The getters then supply their own fallbacks, such as true for
                    // IsTexture and NameOnly for RoomNameStyle.
                    Color = Colors.Transparent;
                    FloorColor = Colors.Transparent;
                    FloorStyle = HatchingStyleType.None;
                    IsTexture = false;
                    RoomNameStyle = HeyaNameType.Hidden;
                    GroupID = -1;
                    ImageFullPass = null;
                }
                else
                {
                    // Each value is read from the new room and written back into it. For example,
                    // Color goes through GetColor and back through GetColorRGB, so the stored
                    // field is replaced by the converted value and each setter raises its
                    // notification.
                    Color = CommonUtils.GetColor(value.Color);
                    FloorColor = CommonUtils.GetColor(value.Floor_color);
                    FloorStyle = (HatchingStyleType)value.Floor_style;
                    IsTexture = value.Texture == 1 ? true : false;
                    RoomNameStyle = (HeyaNameType)value.Size_disp;
                    GroupID = value.Group_id;
                    // The full path joins the data directory and the room's relative Image_path.
                    // The ImageFullPass setter strips it back to a relative path before storing
                    // it.
                    ImageFullPass = Path.Combine(CommonUtils.GetDataDirectoryPath(), SelectedRoom.Image_path);
                }

                // WallType is read from the room alone, so it is notified here.
                this.RaisePropertyChanged("WallType");
                this.RaisePropertyChanged("SelectedRoom");
            }
        }

        /// <summary>
        /// Converts the room's stored color through CommonUtils. The setter also notifies
        /// ColorBrush, because that property is derived from this one.
        /// </summary>
        public Color Color
        {
            get
            {
                if (SelectedRoom == null)
                    return Colors.Transparent;
                return CommonUtils.GetColor(SelectedRoom.Color);
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Color = CommonUtils.GetColorRGB(value);
                RaisePropertyChanged("Color");
                RaisePropertyChanged("ColorBrush");
            }
        }

        /// <summary>
        /// Each read creates a new SolidColorBrush, so bindings pick up the current color after
        /// every ColorBrush notification.
        /// </summary>
        public Brush ColorBrush
        {
            get
            {
                return new SolidColorBrush(this.Color);
            }
        }

        public Color FloorColor
        {
            get
            {
                if (SelectedRoom == null)
                    return Colors.Transparent;
                return CommonUtils.GetColor(SelectedRoom.Floor_color);
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Floor_color = CommonUtils.GetColorRGB(value);
                this.RaisePropertyChanged("FloorColor");
            }
        }

        public HatchingStyleType FloorStyle
        {
            get
            {
                if (SelectedRoom == null)
                    return HatchingStyleType.None;
                return (HatchingStyleType)SelectedRoom.Floor_style;
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Floor_style = (int)value;
                this.RaisePropertyChanged("FloorStyle");
            }
        }

        /// <summary>
        /// Stored as an int: only 1 reads as true, and the setter writes 1 or 0.
        /// </summary>
        public bool IsTexture
        {
            get
            {
                // With no room selected, this getter returns true, not false.
                if (SelectedRoom == null)
                    return true;
                return SelectedRoom.Texture == 1;
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Texture = value ? 1 : 0;
                this.RaisePropertyChanged("IsTexture");
            }
        }

        public string ImageFullPass
        {
            get
            {
                if (SelectedRoom == null)
                    return null;

                return Path.Combine(CommonUtils.GetDataDirectoryPath(), SelectedRoom.Image_path);
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                // Removes every occurrence of the data directory string and then trims leading
                // separators. With a data directory D, the value D\img\a.png is stored as
                // img\a.png. A path outside D is stored as given, apart from leading separators.
                // ImagePass is notified too because it reads the same field.
                SelectedRoom.Image_path = value.Replace(CommonUtils.GetDataDirectoryPath(), "").TrimStart(Path.DirectorySeparatorChar);
                this.RaisePropertyChanged("ImageFullPass");
                this.RaisePropertyChanged("ImagePass");
            }
        }

        /// <summary>
        /// Gives the stored relative path, without the data directory.
        /// </summary>
        public string ImagePass
        {
            get
            {
                if (SelectedRoom == null)
                    return null;
                return SelectedRoom.Image_path;
            }
        }

        public KabeType WallType
        {
            get
            {
                if (SelectedRoom == null)
                    return KabeType.None;
                return (KabeType)SelectedRoom.Wall;
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Wall = (int)value;
                this.RaisePropertyChanged("WallType");
            }
        }

        public HeyaNameType RoomNameStyle
        {
            get
            {
                // With no room selected, this getter returns NameOnly.
                if (SelectedRoom == null)
                    return HeyaNameType.NameOnly;
                return (HeyaNameType)SelectedRoom.Size_disp;
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Size_disp = (int)value;
                this.RaisePropertyChanged("RoomNameStyle");
            }
        }

        public int GroupID
        {
            get
            {
                // -1 is returned when no room is selected; a set value is written straight into
                // the room's Group_id.
                if (SelectedRoom == null)
                    return -1;
                return SelectedRoom.Group_id;
            }
            set
            {
                if (SelectedRoom == null)
                    return;

                this.selectedRoom.Group_id = value;
                this.RaisePropertyChanged("GroupID");
            }
        }
    }
}

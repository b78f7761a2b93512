/*
 * Holds one row of a room list: the room data, a sample brush, and whether the image or colour
 * sample is shown. Property setters notify bindings, and Clone makes a new row that shares the
 * same room and brush objects.
 */
using IxbeZo.Data;
using System;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 室一覧の一件（室データと見本の表示）
    /// </summary>
    public class HeyaListViewModel : ViewModelBase, ICloneable
    {
        /// <summary>
        /// 室データ
        /// </summary>
        private RoomList room;

        /// <summary>
        /// 見本の色
        /// </summary>
        private Brush color;

        /// <summary>
        /// 画像見本の表示
        /// </summary>
        private Visibility imageVisibility;

        /// <summary>
        /// 色見本の表示
        /// </summary>
        private Visibility colorVisibility;

        public RoomList Room
        {
            get { return room; }
            // Room and Color notify on every assignment, even of the same object, unlike the
            // visibility setters below.
            set
            {
                room = value;
                RaisePropertyChanged();
            }
        }

        public Brush Color
        {
            get { return color; }
            set
            {
                color = value;
                RaisePropertyChanged();
            }
        }

        public Visibility ImageVisibility
        {
            get { return imageVisibility; }
            set
            {
                if (imageVisibility == value) return;
                imageVisibility = value;
                RaisePropertyChanged();
            }
        }

        public Visibility ColorVisibility
        {
            get { return colorVisibility; }
            set
            {
                if (colorVisibility == value) return;
                colorVisibility = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 値だけを写す（通知先は写さない）
        /// </summary>
        public object Clone()
        {
            // The object initializer sets the fields directly, so no change notification is raised
            // while cloning; the RoomList and Brush are shared, so edits inside them show through
            // both copies.
            return new HeyaListViewModel
            {
                room = this.room,
                color = this.color,
                imageVisibility = this.imageVisibility,
                colorVisibility = this.colorVisibility,
            };
        }
    }
}

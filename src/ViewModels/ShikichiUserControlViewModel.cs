/*
 * Holds the panel's editable data: corner coordinates, the links between them and the computed
 * areas, each as an observable collection so bound lists follow additions and removals. Coordinate
 * raises its own change events for X and Y, so edits in a grid reach the view without replacing
 * the collection. addMousePoint appends a corner that copies the previous one's position, and
 * resetPoint swaps the whole set for loaded points one item at a time. The collection setters
 * replace the whole list and always notify, even when given the same instance.
 */
using IxbeZo.CadLib;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 敷地パネルの状態（座標、辺、面積）
    /// </summary>
    public class ShikichiUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 敷地の角の座標
        /// </summary>
        public class Coordinate : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private double x;

            private double y;

            public Coordinate(double x, double y, int i)
            {
                this.x = x;
                this.y = y;
                // Index is fixed at construction; in this file it is set to the position the point
                // takes in Points.
                this.Index = i;
            }

            /// <summary>
            /// Copies position and Index; the new object starts with no event subscribers of its
            /// own.
            /// </summary>
            public Coordinate(Coordinate c) : this(c.X, c.Y, c.Index)
            {
            }

            /// <summary>
            /// 入力順の番号
            /// </summary>
            public int Index { get; }

            public double X
            {
                get { return x; }
                set
                {
                    if (x == value) return;
                    x = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X)));
                }
            }

            public double Y
            {
                get { return y; }
                set
                {
                    if (y == value) return;
                    y = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y)));
                }
            }

            public Point Point
            {
                // Point is a struct, so this returns a copy; changing it does not move the
                // coordinate.
                get { return new Point(x, y); }
            }

            /// <summary>
            /// 点と比べたときは位置が同じなら等しい（始点のクリックで閉じる判定）
            /// </summary>
            public override bool Equals(object obj)
            {
                // Exact double comparison, so 1.0 and 1.0000001 are different positions; any other
                // object falls back to reference equality.
                if (obj is Point p)
                {
                    return x == p.X && y == p.Y;
                }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// 座標の一覧
        /// </summary>
        public class CoordinateCollection : ObservableCollection<Coordinate>
        {
            public CoordinateCollection()
            {
            }

            public CoordinateCollection(IEnumerable<Coordinate> collection) : base(collection)
            {
            }
        }

        /// <summary>
        /// 辺（点と点、点と辺の結び）の一覧
        /// </summary>
        public class LinkCollection : ObservableCollection<CadLink>
        {
            public LinkCollection()
            {
            }

            public LinkCollection(IEnumerable<CadLink> collection) : base(collection)
            {
            }
        }

        private CoordinateCollection points = new CoordinateCollection();

        private LinkCollection links = new LinkCollection();

        private ObservableCollection<CadArea> areas = new ObservableCollection<CadArea>();

        /// <summary>
        /// 座標一覧の選択が変わったときの通知先
        /// </summary>
        public SelectionChangedEventHandler selectChanged;

        /// <summary>
        /// 辺一覧の選択が変わったときの通知先
        /// </summary>
        public SelectionChangedEventHandler linkSelectChanged;

        public CoordinateCollection Points
        {
            get { return points; }
            set
            {
                points = value;
                RaisePropertyChanged();
            }
        }

        public LinkCollection Links
        {
            get { return links; }
            set
            {
                links = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<CadArea> Areas
        {
            get { return areas; }
            set
            {
                areas = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 座標を一つ末尾に追加する。位置は最後の座標と同じ（無ければ原点）で、一覧で値を入れる。
        /// </summary>
        public void addMousePoint()
        {
            // The new corner starts on top of the last one so the user only has to edit it, e.g.
            // with corners at indexes 0 to 2 the new one copies corner 2's X and Y and gets Index
            // 3; an empty list starts at (0,0) with Index 0.
            Point p = points.Count > 0 ? points[points.Count - 1].Point : new Point();
            points.Add(new Coordinate(p.X, p.Y, points.Count));
        }

        /// <summary>
        /// 座標を読み込んだ点で置き換える。点を一つずつ削除・追加するので、敷地入力の取り消し対象になる。
        /// </summary>
        public void resetPoint(List<Point> ptList)
        {
            while (points.Count > 0)
            {
                // Removing from the end raises one Remove notification per item and never shifts
                // the remaining items; Clear would raise a single Reset instead.
                points.RemoveAt(points.Count - 1);
            }
            for (int i = 0; i < ptList.Count; i++)
            {
                // Indexes are renumbered from 0 in list order, so loaded points never keep an
                // earlier numbering.
                points.Add(new Coordinate(ptList[i].X, ptList[i].Y, i));
            }
        }
    }
}

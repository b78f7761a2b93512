/*
 * Holds a replaceable collection of points and raises PropertyChanged when the collection itself
 * is swapped for another.
 */
using System.Windows;
using System.ComponentModel;

using System.Collections.ObjectModel;

namespace IxbeZo.CadLib
{
    public sealed class VarData : INotifyPropertyChanged
    {
        ObservableCollection<Point> _items;

        public ObservableCollection<Point> Items
        {
            get
            {
                return _items;
            }
            // Notification is raised on every assignment, even when the same collection is
            // assigned again; changes inside the collection are not reported here.
            set
            {
                this._items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                  new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

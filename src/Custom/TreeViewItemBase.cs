/*
 * Keeps one tree node's selected and expanded state for two-way binding with a TreeViewItem,
 * raising a change notice from each setter.
 */
using IxbeZo.ViewModels;

namespace IxbeZo.Custom
{
    /// <summary>
    /// ツリーの項目（選択・展開の状態をTreeViewItemと結ぶ）
    /// </summary>
    public class TreeViewItemBase : ViewModelBase
    {
        private bool isSelected;

        private bool isExpanded;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Returning on an equal value stops a binding round-trip from raising the same
                // notice again and again.
                if (isSelected == value) return;
                isSelected = value;
                RaisePropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                RaisePropertyChanged();
            }
        }
    }
}

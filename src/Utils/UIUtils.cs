/*
 * Helpers over the WPF element trees. TryFindParent climbs one parent at a time through
 * GetParentObject until it finds an ancestor of the wanted type, and TryFindFromPoint hit-tests a
 * point before climbing the same way. UpdateBindingSources pushes the current values of the listed
 * bound properties back to their sources for an element and all of its visual descendants.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace IxbeZo.Utils
{


    public class UIUtils
    {

        /// <summary>
        /// 親のVisualTreeをさかのぼって、指定した型のコントロールを探す
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            // The search starts at the parent, so the child itself is never returned even when it
            // is a T. The search returns null once the root is passed.
            var target = GetParentObject(child);

            if (target == null) return null;
            {
                var parent = target as T;
                if (parent != null)
                {
                    return parent;
                }
                return TryFindParent<T>(target);
            }
        }

        /// <summary>
        /// バインド先にデータの書き込みを行う
        /// </summary>
        public static void UpdateBindingSources(DependencyObject obj,
                                        params DependencyProperty[] properties)
        {
            // Properties that have no binding on this element are skipped. UpdateSource writes the
            // value now, whatever the binding's update trigger is.
            foreach (var property in properties)
            {
                var binding = BindingOperations.GetBindingExpression(obj, property);
                if (binding != null) binding.UpdateSource();
            }
            var childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (var i = 0; i < childrenCount; ++i)
            {
                // Recurses depth-first through the visual children, applying the same property
                // list at every level.
                UpdateBindingSources(VisualTreeHelper.GetChild(obj, i), properties);
            }
        }

        /// <summary>
        /// 親要素の取得
        /// </summary>
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            var contentElement = child as ContentElement;

            // A ContentElement is not a Visual, so VisualTreeHelper cannot give its parent. The
            // content parent is tried first, then the logical Parent.
            if (contentElement != null)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                var fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }

            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// 指定座標がコントロール上かの判定
        /// </summary>
        /// <typeparam name="T">コントロールの型</typeparam>
        /// <param name="reference">DataGridなど座標上にあるかを調べるコントロール</param> 
        /// <param name="point">座標</param>
        public static T TryFindFromPoint<T>(UIElement reference, Point point)
            where T : DependencyObject
        {
            // The point is in reference's own coordinates. The hit is usually the innermost
            // element under it, such as a TextBlock inside a cell, and the search then climbs to
            // the nearest T, such as a DataGridRow.
            var element = reference.InputHitTest(point) as DependencyObject;
            if (element == null) return null;
            if (element is T)
            {
                return (T)element;
            }
            return TryFindParent<T>(element);
        }
    }
}

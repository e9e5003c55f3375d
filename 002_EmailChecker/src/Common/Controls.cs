using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
    public class Controls
    {
        /// <summary>
        /// Returns a window that shows the view, owned by owner and sized to the view.
        /// </summary>
        public static Window CreateWindow(UserControl view, Window owner, string title)
        {
            Window win = new Window();
            win.Content = view;
            win.Owner = owner;
            win.Title = title;
            win.SizeToContent = SizeToContent.WidthAndHeight;
            win.ResizeMode = ResizeMode.NoResize;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return win;
        }

        /// <summary>
        /// Yields every visual descendant of parent that is a T.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}

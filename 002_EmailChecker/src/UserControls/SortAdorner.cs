using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EmailChecker.UserControls
{
    /// <summary>
    /// Draws the sort direction arrow at the right of a column header.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry ascending = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry descending = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
        {
            Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Nothing is drawn on a header narrower than 20 pixels.
            if (AdornedElement.RenderSize.Width < 20)
                return;
            // The arrow is 7 by 4 units. For a header 100 by 25, it is placed at x 85, y 10.
            drawingContext.PushTransform(new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? ascending : descending);
            // Undoes the PushTransform so later drawing is not shifted.
            drawingContext.Pop();
        }
    }
}

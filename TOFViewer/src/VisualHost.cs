/*
 * Wraps one Visual as a UIElement so a DrawingVisual can sit in a panel's Children.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace TOFViewer
{
    public class VisualHost : UIElement
    {
        public Visual Visual
        {
            get;
            set;
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return Visual == null ? 0 : 1;
            }
        }
        /// <summary>
        /// The index is ignored, since WPF asks only below VisualChildrenCount.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return Visual;
        }
    }
}

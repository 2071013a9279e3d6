/*
 * Makes a WPF material that shows a text label. A Label is given default colours, font, size and
 * text, and Render wraps it in a VisualBrush inside a new DiffuseMaterial.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;

namespace TOFViewer
{
    public class RenderedTextMaterial
    {
        /// <summary>
        /// Static brushes shared by every instance, used as the label's starting colours.
        /// </summary>
        public static readonly SolidColorBrush DEFAULT_BACKGROUND = new SolidColorBrush(Colors.White);
        public static readonly SolidColorBrush DEFAULT_FOREGROUND = new SolidColorBrush(Colors.Black);

        public Label TextLabel = new Label();
        private DiffuseMaterial _Material;
        /// <summary>
        /// Null until Render has run; each call to Render replaces it with a new material.
        /// </summary>
        public DiffuseMaterial Material { get { return _Material; } }

        public RenderedTextMaterial()
        {
            TextLabel.Foreground = DEFAULT_FOREGROUND;
            TextLabel.Background = DEFAULT_BACKGROUND;
            TextLabel.FontFamily = new FontFamily("Arial");
            TextLabel.FontSize = 12;
            TextLabel.Content = "Sample Text";
            TextLabel.Height = 30;
            TextLabel.Width = 100;
            TextLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
            TextLabel.VerticalAlignment = VerticalAlignment.Stretch;
            TextLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
            TextLabel.VerticalContentAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Change TextLabel before calling this. Every call creates a new material and brush, so
        /// models holding the old material keep it.
        /// </summary>
        public void Render()
        {
            _Material = new DiffuseMaterial();
            _Material.Brush = new VisualBrush(TextLabel);
        }
    }
}

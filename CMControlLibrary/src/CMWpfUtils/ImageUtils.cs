using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace CMWpfUtils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Renders the visual, from its own top-left corner, into a 96 dpi Pbgra32 bitmap of the
        /// given size.
        /// </summary>
        public static RenderTargetBitmap RenderToBitmap(Visual visual, double width, double height)
        {
            Size size = new Size(width, height);
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
                context.DrawRectangle(BrushAtOrigin(visual, size), null, new Rect(size));
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, (int)height, 96.0, 96.0, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            return bitmap;
        }

        /// <summary>
        /// Writes the visual, from its own top-left corner, as a one-page XPS document of the
        /// visual's size, replacing any file of that name.
        /// </summary>
        public static void RenderToXPS(Visual visual, string fileName)
        {
            Size size = (visual as UIElement)?.RenderSize ?? VisualTreeHelper.GetDescendantBounds(visual).Size;
            FixedPage page = new FixedPage { Width = size.Width, Height = size.Height };
            page.Children.Add(new Rectangle { Width = size.Width, Height = size.Height, Fill = BrushAtOrigin(visual, size) });
            page.Measure(size);
            page.Arrange(new Rect(size));

            if (File.Exists(fileName))
                File.Delete(fileName);
            using (XpsDocument document = new XpsDocument(fileName, FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(document);
                writer.Write(page);
            }
        }

        /// <summary>
        /// A brush that paints the area of the given size at the visual's own origin, so where the
        /// visual stands in its parent does not shift it.
        /// </summary>
        static VisualBrush BrushAtOrigin(Visual visual, Size size)
        {
            return new VisualBrush(visual) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(size) };
        }

        /// <summary>
        /// The rectangle the element was last arranged in by its parent.
        /// </summary>
        public static Rect GetPreviousArrangeRect(UIElement element)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            return frameworkElement != null ? LayoutInformation.GetLayoutSlot(frameworkElement) : new Rect(element.RenderSize);
        }
    }
}

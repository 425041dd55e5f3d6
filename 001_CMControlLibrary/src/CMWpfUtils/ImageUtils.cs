using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace CMWpfUtils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Renders the visual into a 96 dpi Pbgra32 bitmap of the given size.
        /// </summary>
        public static RenderTargetBitmap RenderToBitmap(Visual visual, double width, double height)
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, (int)height, 96.0, 96.0, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Writes the visual as a one-page XPS document, replacing any file of that name.
        /// </summary>
        public static void RenderToXPS(Visual visual, string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
            using (XpsDocument document = new XpsDocument(fileName, FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(document);
                writer.Write(visual);
            }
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

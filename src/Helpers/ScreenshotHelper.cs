/*
 * Renders a WPF element into a System.Drawing image at 1x or 2x and can optionally frame it on a
 * backdrop with a drop shadow; the result can also be written to disk as a PNG. CaptureScreenshot
 * drives the flow. CaptureElementImage rasterizes the element and converts it through a PNG round
 * trip. CreateBackdropImage then builds a larger canvas, paints the centre of an embedded backdrop
 * onto it, draws shadow rings and places the capture inside the margin.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace GitHub.Helpers
{
    public static class ScreenshotHelper
    {
        public static void CaptureAndSaveScreenshot(FrameworkElement element, int scale, bool addBackdrop, string path)
        {
            // Only 1 and 2 pass this check. The scale multiplies the DPI, the pixel size, the
            // margin and the shadow depth, and it also picks the backdrop resource.
            if (scale < 1 || scale > 2)
            {
                throw new ArgumentOutOfRangeException("scale", "1 and 2 are the only supported scales currently");
            }
            using (var file = File.Create(path))
            using (Image img = CaptureScreenshot(element, scale, addBackdrop))
            {
                img.Save(file, ImageFormat.Png);
            }
        }

        public static Image CaptureScreenshot(FrameworkElement element, int scale, bool addBackdrop)
        {
            var capturedBitmap = CaptureElementImage(element, scale);
            if(!addBackdrop)
                return capturedBitmap;

            // The raw capture is disposed once it has been drawn into the composite, so the caller
            // owns only the returned backdrop image.
            using(capturedBitmap)
                return CreateBackdropImage(capturedBitmap, scale);
        }

        static Image CreateBackdropImage(Image capturedElementImage, int scale)
        {
            // Worked example: at scale 2 the margin is 80 px, so a 300x200 capture produces a
            // 460x360 canvas.
            int marginSize = 40 * scale;

            var screenshotBitmapSize = new System.Drawing.Size(
                capturedElementImage.Width + marginSize * 2, 
                capturedElementImage.Height + marginSize * 2);
            var screenshotBitmap = new Bitmap(
                screenshotBitmapSize.Width,
                screenshotBitmapSize.Height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            try
            {
                using (var gfx = Graphics.FromImage(screenshotBitmap))
                {
                    var offsetArea = new Rectangle(marginSize, marginSize, capturedElementImage.Width, capturedElementImage.Height);
                    DrawBackdrop(scale, screenshotBitmap, gfx);

                    DrawDropShadow(4 * scale, scale, gfx, offsetArea);
                    gfx.DrawImage(capturedElementImage, offsetArea);
                }
                return screenshotBitmap;
            }
            catch
            {
                screenshotBitmap.Dispose();
                throw;
            }
        }

        static void DrawBackdrop(int scale, Bitmap screenshotBitmap, Graphics gfx)
        {
            using (var bkImg = GetScreenshotBackdrop(scale))
            {
                // Only the centre of the backdrop, cropped to the canvas size, is drawn at 1:1.
                // The source offset is half the size difference on each axis.
                gfx.DrawImage(bkImg,
                    new Rectangle(0, 0, screenshotBitmap.Width, screenshotBitmap.Height),
                    new Rectangle((bkImg.Width - screenshotBitmap.Width) / 2, (bkImg.Height - screenshotBitmap.Height) / 2, screenshotBitmap.Width, screenshotBitmap.Height),
                    GraphicsUnit.Pixel);
            }
        }

        static Image CaptureElementImage(FrameworkElement element, int scale)
        {
            var png = new PngBitmapEncoder();
            int dpi = 96 * scale;
            // The size comes from the element's declared Width and Height, not its rendered size.
            // For example, a 100x50 element at scale 2 (192 dpi) renders to 200x100 pixels.
            var elementSize = new System.Drawing.Size((int)element.Width * scale, (int)element.Height * scale);
            var target = new RenderTargetBitmap(elementSize.Width, elementSize.Height, dpi, dpi, PixelFormats.Pbgra32);
            target.Render(element);
            png.Frames.Add(BitmapFrame.Create(target));
            using (var stream = new MemoryStream())
            {
                png.Save(stream);
                stream.Position = 0;
                return Image.FromStream(stream);
            }
        }

        static void DrawDropShadow(int depth, int offset, Graphics gfx, Rectangle rect)
        {
            // Shifting the origin by offset and shrinking the width and height by the same amount
            // keeps the right and bottom edges in place. Only the top-left corner moves inward, so
            // the shadow shows along the right and bottom.
            rect.Offset(offset, offset);
            rect.Width -= offset;
            rect.Height -= offset;

            for (int i = 0; i < depth; i++)
            {
                // Alpha fades linearly outward as each ring grows by one pixel per side. For
                // example, depth 8 gives alpha values of 77, 67, 57 and so on, down to 9.
                var alphaPercentage = (double)(depth - i) / depth;
                var alpha = (int)(77 * alphaPercentage);
                using (var p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(alpha, System.Drawing.Color.Black), 1f)) // 30% alpha
                {
                    gfx.DrawRectangle(p, rect);
                    rect.Inflate(1, 1);
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "minHeight")]
        static Image GetScreenshotBackdrop(int scale)
        {
            // Scale 1 selects the standard backdrop resource, and any other scale selects the @2x
            // name.
            var backdropResource = scale == 1 ? 
                "GitHub.Images.screenshot-background.png" : 
                "JalroRen.Images.screenshot-background@2x.png";

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(backdropResource))
            {
                return Image.FromStream(stream);
            }
        }
    }
}

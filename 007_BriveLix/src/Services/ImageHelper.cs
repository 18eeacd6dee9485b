/*
 * Renders WPF elements to encoded image streams, files or System.Drawing images, converts
 * 96-per-inch units to pixels, merges and crops System.Drawing images, and turns WPF brushes into
 * GDI+ brushes. FrameworkElementToStream does the rendering: it sizes a RenderTargetBitmap from
 * the converted width and height, renders the element and encodes it with the encoder chosen by
 * ImageEncodeToImageEncoder. The file and image variants rewind and reuse that stream. The merge
 * and crop methods draw into a new 32-bit ARGB bitmap cleared to white for JPEG sources and
 * transparent otherwise. They then save it in the source's format and reload it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BriveLix.Services
{
    /// <summary>
    /// 画像を処理するための機能
    /// </summary>
    public class ImageHelper
    {
        public enum ImageEncode { PNG, JEPG, GIF, BMP, TIFF, WMP }

        /// <summary>
        /// Scales by dpi/96 and rounds up, so 10 at 144 dpi gives 15 and 10 at 120 dpi gives 13
        /// (12.5 rounded up).
        /// </summary>
        public static int ConvertPointToPixelPoint(int point, bool isX, double dpi)
        {
            return (int)Math.Ceiling(point * dpi / 96);
        }

        public static System.Drawing.Point ConvertPointToPixelPoint(System.Drawing.Point point, double dpiX, double dpiY)
        {
            // Goes through the WPF Point overload so X and Y each use their own DPI.
            System.Windows.Point cnv = ConvertPointToPixelPoint(new System.Windows.Point(point.X, point.Y), dpiX, dpiY);
            return new System.Drawing.Point((int) cnv.X, (int)cnv.Y);
        }

        public static System.Windows.Point ConvertPointToPixelPoint(System.Windows.Point point, double dpiX, double dpiY)
        {
            // Each axis rounds up on its own, so (100, 50) at 144 and 96 dpi gives (150, 50).
            return new System.Windows.Point((int)Math.Ceiling(point.X * dpiX / 96), (int)Math.Ceiling(point.Y * dpiY / 96));
        }

        public static System.IO.MemoryStream FrameworkElementToStream(FrameworkElement visual, ImageEncode encode, double width, double heigh, double dpiX, double dpiY)
        {
            //ビットマップ画像に変換
            System.Windows.Point wh = ConvertPointToPixelPoint(new System.Windows.Point(width, heigh), dpiX, dpiY);

            // The pixel size comes from the converted size while the bitmap keeps the given DPI,
            // so the element's 96-based layout fills the whole bitmap.
            var bmp = new RenderTargetBitmap((int)wh.X, (int)wh.Y, dpiX, dpiY, PixelFormats.Pbgra32);
            bmp.Clear();
            bmp.Render(visual);

            var frame = BitmapFrame.Create(bmp);

            var encoder = ImageEncodeToImageEncoder(encode);
            encoder.Frames.Add(frame);
            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            // The stream is returned positioned at its end after Save, so callers must set
            // Position to 0 before reading, as the two methods below do.
            return stream;
        }

        public static void FrameworkElementToImageFile(FrameworkElement visual, ImageEncode encode, string fileName, double width, double heigh, double dpiX, double dpiY)
        {
            // Both streams are disposed here; the rewind below is needed or CopyTo would copy
            // nothing.
            using (var stream = FrameworkElementToStream(visual, encode, width, heigh, dpiX, dpiY))
            using (var fileStream = System.IO.File.Create(fileName))
            {
                stream.Position = 0;
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// The memory stream is not disposed because GDI+ needs the stream kept open for as long as
        /// the returned Image is used.
        /// </summary>
        public static System.Drawing.Image FrameworkElementToImage(FrameworkElement visual, ImageEncode encode, double width, double heigh, double dpiX, double dpiY)
        {
            var stream = FrameworkElementToStream(visual, encode, width, heigh, dpiX, dpiY);
            stream.Position = 0;
            return System.Drawing.Image.FromStream(stream);
        }

        public static System.Drawing.Image ImageMerge(System.IO.MemoryStream Image1, System.IO.MemoryStream Image2, System.Drawing.Point point, bool resize)
        {
            var image1 = System.Drawing.Image.FromStream(Image1);
            var image2 = System.Drawing.Image.FromStream(Image2);
            // Without resize the canvas is image1's size and image2 is clipped at its edges. With
            // resize it grows to hold image2 at point, so a 100x80 image1 and a 50x50 image2 at
            // (70, 40) give 120x90.
            Bitmap image = !resize
                ? new Bitmap(image1.Width, image1.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                : new Bitmap(Math.Max(image1.Width, image2.Width + point.X), Math.Max(image1.Height, image2.Height + point.Y), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // Copying image1's resolution keeps the saved result at image1's DPI instead of the
            // bitmap default.
            image.SetResolution(image1.HorizontalResolution, image1.VerticalResolution);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            {
                // JPEG has no alpha channel, so the background is cleared to white there and to
                // transparent for other formats.
                if (image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {
                    g.Clear(System.Drawing.Color.White);
                }
                else
                {
                    g.Clear(System.Drawing.Color.Transparent);
                }

                // image1 is drawn at the origin first so that image2 lands on top of it at point.
                g.DrawImage(image1, new System.Drawing.PointF(0, 0));
                g.DrawImage(image2, point);
            }
            var stream = new System.IO.MemoryStream();
            // Saving in image1's format and reloading makes the returned Image carry that
            // RawFormat, which ImageToFile and ImageToByteArray later save with.
            image.Save(stream, image1.RawFormat);
            stream.Position = 0;
            return System.Drawing.Image.FromStream(stream);
        }

        public static System.Drawing.Image ImageMerge(System.Drawing.Image Image1, System.Drawing.Image Image2, System.Drawing.Point point, bool resize)
        {
            // Same sizing, background and format rules as the stream overload, taking already
            // loaded images.
            Bitmap image = !resize
                ? new Bitmap(Image1.Width, Image1.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                : new Bitmap(Math.Max(Image1.Width, Image2.Width + point.X), Math.Max(Image1.Height, Image2.Height + point.Y), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            image.SetResolution(Image1.HorizontalResolution, Image1.VerticalResolution);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            {
                if (Image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {

                    g.Clear(System.Drawing.Color.White);
                }
                else
                {
                    g.Clear(System.Drawing.Color.Transparent);
                }
                g.DrawImage(Image1, new System.Drawing.PointF(0, 0));
                g.DrawImage(Image2, point);
            }
            var stream = new System.IO.MemoryStream();
            image.Save(stream, Image1.RawFormat);
            stream.Position = 0;
            return System.Drawing.Image.FromStream(stream);
        }

        public static System.Drawing.Image ImageCutting(System.Drawing.Image Image1, System.Drawing.Rectangle rectangle)
        {
            // The canvas is exactly the rectangle's size, so the crop always starts at the canvas
            // origin.
            Bitmap image = new System.Drawing.Bitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            image.SetResolution(Image1.HorizontalResolution, Image1.VerticalResolution);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            {
                if (Image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {

                    g.Clear(System.Drawing.Color.White);
                }
                else
                {
                    g.Clear(System.Drawing.Color.Transparent);
                }
                // Copies the source region given in pixels, so the rectangle (10, 20, 30, 40)
                // takes source columns 10 to 39 and rows 20 to 59.
                g.DrawImage(Image1, 0, 0, rectangle, GraphicsUnit.Pixel);
            }
            var stream = new System.IO.MemoryStream();
            image.Save(stream, Image1.RawFormat);
            stream.Position = 0;
            return System.Drawing.Image.FromStream(stream);
        }

        public static void ImageToFile(System.Drawing.Image image, string fileName)
        {
            // Saves in the image's own RawFormat, so the file's contents follow the image's
            // format, not the file name's extension.
            using (System.IO.FileStream fileStream = System.IO.File.Create(fileName))
                image.Save(fileStream, image.RawFormat);
        }
        public static byte[] ImageToByteArray(System.Drawing.Image image)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // An image with no property items is saved as PNG; one with property items keeps
                // its RawFormat.
                if(image.PropertyIdList.Length != 0)
                    image.Save(ms, image.RawFormat);
                else
                    image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
        //Brush

        public static System.Drawing.Brush BrushToBrush(System.Windows.Media.Brush brush)
        {
            // Converts through text: the WPF brush's string form is parsed back by the GDI+
            // ColorConverter into a solid color.
            return new System.Drawing.SolidBrush(
                (System.Drawing.Color)new System.Drawing.ColorConverter().ConvertFromString(
                    new System.Windows.Media.BrushConverter().ConvertToString(brush)));
        }

        //変換関数
        public static System.Windows.Media.Imaging.BitmapEncoder ImageEncodeToImageEncoder(ImageEncode imageEncode)
        {
            // Any value outside the enum's members returns null.
            switch (imageEncode)
            {
                case ImageEncode.PNG:
                    return new PngBitmapEncoder();
                case ImageEncode.JEPG:
                    return new JpegBitmapEncoder();
                case ImageEncode.GIF:
                    return new GifBitmapEncoder();
                case ImageEncode.BMP:
                    return new BmpBitmapEncoder();
                case ImageEncode.TIFF:
                    return new TiffBitmapEncoder();
                case ImageEncode.WMP:
                    return new WmpBitmapEncoder();
                default:
                    return null;
            }
        }
    }
}

/*
 * Image utilities bridging WPF and System.Drawing: a WPF element is rendered at a chosen DPI into
 * an encoded MemoryStream, which can then become a file or a GDI+ Image. The GDI+ helpers overlay
 * one image on another, crop a rectangle, save to a file or a byte array, and turn a WPF brush
 * into a GDI+ brush. The overlay and crop helpers share one pattern: draw onto a 32-bit ARGB
 * bitmap at the source's resolution, clear it white for JPEG sources and transparent otherwise,
 * then re-encode in the source's format and reload. Sizes given in 96-DPI units are scaled to
 * pixels by ConvertPointToPixelPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;

namespace BriveLix.Moudle
{
    public class ImageHelper
    {
        /// <summary>
        /// 将FrameworkElement内的图形保存到MemoryStream对象中
        /// </summary>
        /// <param name="visual">需要处理的FrameworkElement对象</param>
        /// <param name="encode">图片编码</param>
        /// <returns></returns>
        public static MemoryStream FrameworkElementToStream(FrameworkElement visual, ImageEncode encode, double width, double heigh, double dpiX, double dpiY)
        {
            //利用RenderTargetBitmap以visual为模板，创建一个Bitmap对象
            System.Windows.Point point = ConvertPointToPixelPoint(new System.Windows.Point(width, heigh), dpiX, dpiY);
            // Width and height are device-independent units, and the converted point holds pixels
            // rounded up, e.g. 200 × 150 at 120 DPI gives 250 × 188 (187.5 rounded up).
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)point.X, (int)point.Y, dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Clear();
            // Render draws the element onto the cleared bitmap, and anything outside the pixel
            // area is cut off.
            renderTargetBitmap.Render(visual);
            //创建一个BitmapEncoder对象
            BitmapFrame bitmapFrame = BitmapFrame.Create(renderTargetBitmap);
            // This is null for an ImageEncode value with no case, and in that case the next line
            // throws.
            BitmapEncoder bitmapEncoder = ImageEncodeToImageEncoder(encode);
            bitmapEncoder.Frames.Add(bitmapFrame);
            MemoryStream memoryStream = new MemoryStream();
            // Save leaves the stream's position at the end of the written data.
            bitmapEncoder.Save(memoryStream);
            //返回生成后的数据流
            return memoryStream;
        }

        public static void FrameworkElementToImageFile(FrameworkElement visual, ImageEncode encode, string fileName, double width, double heigh, double dpiX, double dpiY)
        {
            MemoryStream stream = FrameworkElementToStream(visual, encode, width, heigh, dpiX, dpiY);
            // The stream is rewound because CopyTo copies from the current position, which Save
            // left at the end; without this the file would be empty.
            stream.Position = 0;
            using (FileStream file = File.Create(fileName))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// The stream is not disposed, because a GDI+ Image loaded from a stream keeps reading from
        /// it for its lifetime.
        /// </summary>
        public static System.Drawing.Image FrameworkElementToImage(FrameworkElement visual, ImageEncode encode, double width, double heigh, double dpiX, double dpiY)
        {
            MemoryStream stream = FrameworkElementToStream(visual, encode, width, heigh, dpiX, dpiY);
            return System.Drawing.Image.FromStream(stream);
        }


        /// <summary>
        /// Draws Image2 over Image1 with its top-left corner at point. Without resize, the canvas
        /// is Image1's size and Image2 is clipped. With resize, the canvas grows to fit both, e.g.
        /// Image1 100×80 and Image2 50×50 at (70,40) gives max(100,120) × max(80,90) = 120×90.
        /// </summary>
        public static System.Drawing.Image ImageMerge(System.IO.MemoryStream Image1, System.IO.MemoryStream  Image2, System.Drawing.Point point, bool resize)
        {
            System.Drawing.Image image1 = System.Drawing.Image.FromStream(Image1);
            System.Drawing.Image image2 = System.Drawing.Image.FromStream(Image2);
            Bitmap bitmap = null;
            if (resize == false)
                bitmap = new Bitmap(image1.Width, image1.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            else
                bitmap = new Bitmap(Math.Max(image1.Width, image2.Width + point.X), Math.Max(image1.Height, image2.Height + point.Y), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The canvas takes Image1's DPI, so DrawImage, which scales by resolution, draws
            // Image1 at its native pixel size.
            bitmap.SetResolution(image1.HorizontalResolution, image1.VerticalResolution);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                // JPEG cannot store transparency, so a JPEG source gets a white background; other
                // formats keep transparent margins.
                if (image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {
                    graphics.Clear(System.Drawing.Color.White);
                }
                else
                {
                    graphics.Clear(System.Drawing.Color.Transparent);
                }
                graphics.DrawImage(image1, new System.Drawing.PointF(0, 0));
                graphics.DrawImage(image2, point);
            }
            MemoryStream memoryStream = new MemoryStream();
            // The result is encoded in Image1's original format and reloaded, so it carries that
            // format as its RawFormat.
            bitmap.Save(memoryStream, image1.RawFormat);
            return System.Drawing.Bitmap.FromStream(memoryStream);
        }

        /// <summary>
        /// Same overlay as the stream overload above, for images that are already decoded.
        /// </summary>
        public static System.Drawing.Image ImageMerge(System.Drawing.Image Image1, System.Drawing.Image Image2, System.Drawing.Point point, bool resize)
        {
            Bitmap bitmap = null;
            if (resize == false)
                bitmap = new Bitmap(Image1.Width, Image1.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            else
                bitmap = new Bitmap(Math.Max(Image1.Width, Image2.Width + point.X), Math.Max(Image1.Height, Image2.Height + point.Y), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            bitmap.SetResolution(Image1.HorizontalResolution, Image1.VerticalResolution);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                if (Image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {
                    graphics.Clear(System.Drawing.Color.White);
                }
                else
                {
                    graphics.Clear(System.Drawing.Color.Transparent);
                }
                graphics.DrawImage(Image1, new System.Drawing.PointF(0, 0));
                graphics.DrawImage(Image2, point);
            }
            MemoryStream memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, Image1.RawFormat);
            return System.Drawing.Bitmap.FromStream(memoryStream);
        }

        /// <summary>
        /// Copies the part of Image1 inside rectangle, measured in pixels, into a new image of the
        /// rectangle's size, with the region's top-left corner placed at 0,0.
        /// </summary>
        public static System.Drawing.Image ImageCutting(System.Drawing.Image Image1, System.Drawing.Rectangle rectangle)
        {
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmap.SetResolution(Image1.HorizontalResolution, Image1.VerticalResolution);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                if (Image1.RawFormat.Guid == ImageFormat.Jpeg.Guid)
                {
                    graphics.Clear(System.Drawing.Color.White);
                }
                else
                {
                    graphics.Clear(System.Drawing.Color.Transparent);
                }
                graphics.DrawImage(Image1, 0, 0, rectangle, GraphicsUnit.Pixel);
            }
            MemoryStream memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, Image1.RawFormat);
            return System.Drawing.Bitmap.FromStream(memoryStream);
        }

        /// <summary>
        /// Writes the image in its own RawFormat; File.Create overwrites any existing file.
        /// </summary>
        public static void ImageToFile(System.Drawing.Image image, string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                image.Save(stream, image.RawFormat);
            }
        }

        public static byte[] ImageToByteArray(System.Drawing.Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // An image with no property items, such as EXIF tags, is encoded as PNG; otherwise
                // it is written in its RawFormat.
                if (image.PropertyIdList.Length == 0)
                    image.Save(stream, ImageFormat.Png);
                else
                    image.Save(stream, image.RawFormat);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// WPF中的BRUSH转换为System.Drawing中的Brush
        /// </summary>
        /// <param name="brush"></param>
        /// <returns></returns>
        public static System.Drawing.Brush BrushToBrush(System.Windows.Media.Brush brush)
        {
            // The conversion goes through text: WPF's BrushConverter writes the brush as a string
            // such as #FFFF0000, and System.Drawing's ColorConverter parses it back. Only brushes
            // that print as a color give a result.
            System.Drawing.Color color = (System.Drawing.Color)new System.Drawing.ColorConverter().ConvertFromString(
                new BrushConverter().ConvertToString(brush));
            return new SolidBrush(color);
        }


        /// <summary>
        /// Maps the enum to a new WPF encoder; any value outside the six cases returns null.
        /// </summary>
        public static BitmapEncoder ImageEncodeToImageEncoder(ImageEncode imageEncode)
        {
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

        /// <summary>
        /// Scales one coordinate from 96-DPI units to pixels, rounding up: 100 at 144 DPI gives
        /// 150, and 101 gives 152 (151.5 rounded up).
        /// </summary>
        public static int ConvertPointToPixelPoint(int point, bool isX, double dpi)
        {
            return (int)Math.Ceiling(point * dpi / 96);
        }

        /// <summary>
        /// System.Drawing.Point wrapper around the WPF overload below.
        /// </summary>
        public static System.Drawing.Point ConvertPointToPixelPoint(System.Drawing.Point point, double dpiX, double dpiY)
        {
            System.Windows.Point temp = ConvertPointToPixelPoint(new System.Windows.Point(point.X, point.Y), dpiX, dpiY);
            return new System.Drawing.Point((int)temp.X, (int)temp.Y);
        }

        public static System.Windows.Point ConvertPointToPixelPoint(System.Windows.Point point, double dpiX, double dpiY)
        {
            // Each axis uses its own DPI and rounds up, so a fractional pixel is never dropped.
            return new System.Windows.Point((int)Math.Ceiling(point.X * dpiX / 96), (int)Math.Ceiling(point.Y * dpiY / 96));
        }

        public enum ImageEncode
        {
            PNG,
            JEPG,
            GIF,
            BMP,
            TIFF,
            WMP
        }
    }
}

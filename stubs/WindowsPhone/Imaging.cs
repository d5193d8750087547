// Stand-in for the Windows Phone 7.1 SDK's bitmaps: WriteableBitmap, the SaveJpeg extension and
// PictureDecoder. JPEG decoding and encoding are handed on to StbImageSharp and StbImageWriteSharp.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media.Imaging {
    /// <summary>Pixels are 32-bit ARGB ints, row by row.</summary>
    public class WriteableBitmap : ImageSource {
        public WriteableBitmap(int pixelWidth, int pixelHeight) {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }

        /// <summary>Counts the Invalidate calls: each asks the screen to redraw the pixels.</summary>
        public int Version { get; private set; }

        public void Invalidate() => Version++;
    }

    public static class Extensions {
        /// <summary>Encodes the bitmap, scaled to the target size, as a JPEG. Orientation is not applied.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality) {
            new ImageWriter().WriteJpg(Rgba(bitmap, targetWidth, targetHeight), targetWidth, targetHeight,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }

        /// <summary>Encodes the bitmap as a PNG: the phone's screen.</summary>
        public static void SavePng(this WriteableBitmap bitmap, Stream targetStream) {
            new ImageWriter().WritePng(Rgba(bitmap, bitmap.PixelWidth, bitmap.PixelHeight), bitmap.PixelWidth, bitmap.PixelHeight,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream);
        }

        private static byte[] Rgba(WriteableBitmap bitmap, int width, int height) {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    int argb = bitmap.Pixels[y * bitmap.PixelHeight / height * bitmap.PixelWidth + x * bitmap.PixelWidth / width];
                    int i = (y * width + x) * 4;
                    rgba[i] = (byte)(argb >> 16);
                    rgba[i + 1] = (byte)(argb >> 8);
                    rgba[i + 2] = (byte)argb;
                    rgba[i + 3] = (byte)(argb >> 24);
                }
            }
            return rgba;
        }
    }
}

namespace Microsoft.Phone {
    public static class PictureDecoder {
        public static WriteableBitmap DecodeJpeg(Stream source) {
            ImageResult image = ImageResult.FromStream(source, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            WriteableBitmap bitmap = new WriteableBitmap(image.Width, image.Height);
            byte[] d = image.Data;
            for (int i = 0; i < bitmap.Pixels.Length; i++) {
                bitmap.Pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
            }
            return bitmap;
        }
    }
}

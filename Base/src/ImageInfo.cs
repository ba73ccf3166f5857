using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Base
{
    /// <summary>
    /// A picture: a binary of an FB2, or a bitmap added in the editor. The bitmap of a binary is
    /// built from its bytes on first use, so the bytes can be read where there is no WPF.
    /// </summary>
    public class ImageInfo : INotifyPropertyChanged
    {
        BitmapImage bmp;
        int fullWidth, decodeWidth;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The picture's bytes as the book stores them; null for a bitmap given as one.</summary>
        public byte[] Data { get; }
        /// <summary>The picture's name: the binary's id in an FB2.</summary>
        public string Text { get; set; }
        /// <summary>The extension with its point, from the content type (".jpeg").</summary>
        public string Extension { get; set; }

        public ImageInfo() { }

        public ImageInfo(byte[] data) { Data = data; }

        public bool IsLoaded => Data != null || bmp != null;

        /// <summary>The bitmap; one built from the bytes keeps them as its StreamSource. Null when they are no picture.</summary>
        public BitmapImage BmpImage
        {
            get
            {
                if (bmp == null && Data != null)
                {
                    bmp = decode(0);
                    fullWidth = bmp?.PixelWidth ?? 0;
                }
                return bmp;
            }
            set { bmp = value; }
        }

        public BitmapImage Image => BmpImage;

        public BitmapImage bit => BmpImage;

        BitmapImage decode(int width)
        {
            try
            {
                var b = new BitmapImage();
                b.BeginInit();
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.StreamSource = new MemoryStream(Data);
                b.DecodePixelWidth = width;
                b.EndInit();
                return b;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Builds the bitmap on the dispatcher's thread, so that thread's controls can show it.</summary>
        public void init(Dispatcher dispatcher)
        {
            if (Data != null && bmp?.Dispatcher != dispatcher)
                dispatcher.Invoke(() => { bmp = null; _ = BmpImage; });
        }

        /// <summary>
        /// The picture is shown width wide (device independent units; dpiZoom is 1 / the
        /// screen's scale): a picture larger than that on the screen is decoded again at the
        /// shown size, so it takes less memory; it is never decoded larger than its own size.
        /// </summary>
        public void resize(double width, double dpiZoom)
        {
            if (BmpImage == null || Data == null || dpiZoom <= 0)
                return;
            int w = (int)Math.Ceiling(width / dpiZoom);
            if (w <= 0 || w >= fullWidth)
                w = 0;
            if (w == decodeWidth)
                return;
            decodeWidth = w;
            bmp = decode(w) ?? bmp;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BmpImage)));
        }
    }
}

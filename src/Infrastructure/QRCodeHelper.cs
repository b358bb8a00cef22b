using QRCoder;
using System.IO;
using System.Windows.Media.Imaging;

namespace SolviRel.Infrastructure
{
    public static class QRCodeHelper
    {
        /// <summary>
        /// The QR code of text as an image.
        /// </summary>
        public static BitmapImage GetQRImage(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the stream during EndInit, so the image no longer needs it
                // afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(new PngByteQRCode(data).GetGraphic(10));
                image.EndInit();
                return image;
            }
        }
    }
}

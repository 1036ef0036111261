using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// Изображение штрих-кода на странице.
    /// </summary>
    public abstract class BarcodeElement : PageElement
    {
        /// <summary>
        /// Изображение штрих-кода (содержимое файла изображения).
        /// </summary>
        public byte[] BarCodeData { get; set; }

        public override double Height
        {
            // Decodes BarCodeData again on every read. BarCodeData must be set before Height or
            // Draw is used.
            get { return GetSize(GetImage()).Height; }
        }

        /// <summary>
        /// Размер изображения на странице.
        /// </summary>
        protected virtual Size GetSize(BitmapSource image)
        {
            return new Size(image.Width, image.Height);
        }

        /// <summary>
        /// Возвращает изображение из <see cref="BarCodeData"/>.
        /// </summary>
        protected virtual BitmapSource GetImage()
        {
            // OnLoad reads the whole stream while the frame is created, so the bitmap does not
            // depend on the stream afterwards.
            return BitmapFrame.Create(new MemoryStream(BarCodeData), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        public override void Draw(DrawingContext dc)
        {
            var image = GetImage();
            dc.DrawImage(image, new Rect(Location, GetSize(image)));
        }
    }

    /// <summary>
    /// Штрих-код EAN-13 (изображение BMP, при необходимости повернутое).
    /// </summary>
    public class EAN13BarcodeElement : BarcodeElement
    {
        /// <summary>
        /// Поворот изображения.
        /// </summary>
        public Rotation Rotation { get; set; }
        /// <summary>
        /// Цифры кода.
        /// </summary>
        public string Digits { get; set; }

        protected override BitmapSource GetImage()
        {
            var image = base.GetImage();
            // Rotation values 0..3 give 0, 90, 180 and 270 degrees. At 90 and 270 the returned
            // bitmap has width and height swapped, so the size used by Draw follows the rotation.
            return Rotation == Rotation.Rotate0 ? image : new TransformedBitmap(image, new RotateTransform(90 * (int)Rotation));
        }
    }

    /// <summary>
    /// QR-код: печатается квадратом со стороной 170 (1/96 дюйма) при любой версии кода.
    /// </summary>
    public class QRBarcodeElement : BarcodeElement
    {
        private const double Side = 170;

        protected override Size GetSize(BitmapSource image)
        {
            // The image's pixel size is ignored. 170 units at 1/96 inch is about 1.77 inch.
            return new Size(Side, Side);
        }
    }
}

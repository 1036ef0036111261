using QRLib.Data;

namespace QRLib
{
    /// <summary>
    /// QR-коды страницы, отличной от первой: два внизу
    /// </summary>
    public class OtherPageQrCodes : PageQrCodes
    {
        public OtherPageQrCodes(ReserveData reserveData)
            : base(reserveData, QrUtils.LowerQrCodesCount)
        {
        }
    }
}

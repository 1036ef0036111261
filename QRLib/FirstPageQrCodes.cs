using QRLib.Data;

namespace QRLib
{
    /// <summary>
    /// QR-коды первой страницы: один вверху справа и два внизу
    /// </summary>
    public class FirstPageQrCodes : PageQrCodes
    {
        public FirstPageQrCodes(ReserveData reserveData)
            : base(reserveData, QrUtils.LowerQrCodesCount + 1)
        {
        }
    }
}

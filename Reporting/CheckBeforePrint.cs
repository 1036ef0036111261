/*
 * Checks a WPF print ticket and print queue against the paper size, resolution, toner, duplex,
 * orientation, quality, scaling and pages-per-sheet settings that a printed certificate needs, and
 * decides whether printing may go ahead. Run sorts what it finds into two lists: errors, which
 * block printing outright, and warnings, which the user may accept. Errors are shown in a stop
 * dialog and Run returns false. Otherwise any warnings are shown in an OK/Cancel dialog and the
 * user's choice is returned. With no findings, or with no ticket at all, Run returns true without
 * showing a dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;

namespace ZendaRen.SpravkaBK.Reporting
{
    public static class CheckBeforePrint
    {
        static bool CheckPrinterHasBeenSelectedBefore(PrintQueue printQueue, List<PageVisual> pages)
        {
            return true;
        }

        public static bool Run(List<PageVisual> pages, PrintQueue printQueue, PrintTicket ticket)
        {
            if (!CheckPrinterHasBeenSelectedBefore(printQueue, pages))
                return false;

            var warnings = new List<string>();
            var errors = new List<string>();
            // Sizes listed here pass silently. A size in supportedA5 raises an error, and any
            // other known size raises a warning. An Unknown or missing size is not checked at all.
            var supportedA4 = new[] { PageMediaSizeName.ISOA4, PageMediaSizeName.ISOA4Rotated, PageMediaSizeName.ISOA4Extra, PageMediaSizeName.OtherMetricA4Plus };
            var supportedA5 = new[] { PageMediaSizeName.NorthAmericaLetter, PageMediaSizeName.NorthAmericaLetterRotated, PageMediaSizeName.NorthAmericaLetterExtra, 
            PageMediaSizeName.NorthAmericaLetterPlus, PageMediaSizeName.ISOA5, PageMediaSizeName.ISOA5Rotated, PageMediaSizeName.ISOA5Extra, 
            PageMediaSizeName.ISOA6, PageMediaSizeName.ISOA6Rotated, PageMediaSizeName.ISOA7, PageMediaSizeName.ISOA8, PageMediaSizeName.ISOA9};

            // Without a ticket Run returns true before any check, including the toner checks,
            // which need only the queue.
            if (ticket == null)
                return true;

            if (ticket.PageMediaSize != null && ticket.PageMediaSize.PageMediaSizeName != null)
            {
                if (ticket.PageMediaSize.PageMediaSizeName.Value != PageMediaSizeName.Unknown)
                {
                    if (supportedA5.Contains(ticket.PageMediaSize.PageMediaSizeName.Value))
                        errors.Add(string.Format("печать справки на бумаге формата {0} невозможна. Поменяйте в настройках принтера формат бумаги на A4.", ticket.PageMediaSize.PageMediaSizeName.Value));
                    else if (!supportedA4.Contains(ticket.PageMediaSize.PageMediaSizeName.Value))
                        warnings.Add("программа не смогла удостовериться в корректности размера бумаги на принтере. Формат бумаги должен быть A4. Поменяйте в настройках принтера формат бумаги на A4 или убедитесь, что печать проходит корректно.");
                }
            }

            // Warns when either axis is below 600 dpi. For example, 600 by 300 warns. An axis that
            // has no value is ignored.
            if (ticket.PageResolution != null &&
                (ticket.PageResolution.X < 600 && ticket.PageResolution.X != null || ticket.PageResolution.Y < 600 && ticket.PageResolution.Y != null))
            {
                warnings.Add("Для обеспечения надлежащего качества печати разрешение при печати должно быть не менее 600 dpi. Проверьте, не включен ли режим печати с другим разрешением в настройках принтера.");
            }

            // Low toner and missing toner are checked separately, so both warnings can appear
            // together.
            if (printQueue != null && printQueue.IsTonerLow)
                warnings.Add("в принтере недостаточно тонера. Напоминаем, что справки должны быть отпечатаны в надлежащем качестве: не бледные, без полос и пробелов." );

            if (printQueue != null && !printQueue.HasToner)
                warnings.Add("в принтере отсутствует тонер.");

            // Unknown and one-sided pass, and any two-sided mode warns.
            if (ticket.Duplexing != null && ticket.Duplexing != Duplexing.Unknown && ticket.Duplexing != Duplexing.OneSided)
                warnings.Add("установлен режим двусторонней печати. Напоминаем, что справки должны быть отпечатаны в одностороннем режиме.");

            // Any orientation other than Portrait warns, and this includes Unknown, unlike the
            // duplex and quality checks.
            if (ticket.PageOrientation != null && ticket.PageOrientation != PageOrientation.Portrait)
                warnings.Add("не установлен режим портретной ориентации страниц при печати. Напоминаем, что справки должны быть отпечатаны в портретной ориентации.");

            // Draft, Fax and Text block printing, and High and Normal pass. Any other known
            // quality, such as Photographic, only warns.
            var goodOutputQualities = new[] { OutputQuality.High, OutputQuality.Normal };
            var awfulOutputQualities = new[] { OutputQuality.Draft, OutputQuality.Fax, OutputQuality.Text };
            if (ticket.OutputQuality != null && ticket.OutputQuality != OutputQuality.Unknown)
            {
                if (awfulOutputQualities.Contains(ticket.OutputQuality.Value))
                    errors.Add(string.Format("печать в экономичном режиме (текущая установка: {0}) невозможна.", ticket.OutputQuality.Value));
                else if (!goodOutputQualities.Contains(ticket.OutputQuality.Value))
                    warnings.Add(string.Format("проверьте качество печати справки (текущая установка: {0}).", ticket.OutputQuality.Value));
            }

            // Any scale other than 100 percent warns; for example, 95 warns.
            if (ticket.PageScalingFactor != null && ticket.PageScalingFactor != 100)
                warnings.Add("установлен режим масштабирования. Напоминаем, что масштабирование при печати недопустимо.");

            if (ticket.PagesPerSheet != null && ticket.PagesPerSheet != 1)
                warnings.Add("установлен режим печати нескольких страниц на одном листе. Напоминаем, что допускается печать только одной страницы на листе.");

            // Errors take precedence. When any exist, the warnings are never shown and Run returns
            // false after the stop dialog.
            if (errors.Any())
            {
                MessageBox.Show(string.Format("Печать справки невозможна. Указанные ниже проблемы следует устранить (возможно, для этого потребуется изменить настройки драйвера принтера):\n{0}",
                    string.Join("\n", errors.Select(e => string.Format("   - {0}", e)).ToArray())), "Печать справки", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (warnings.Any())
            {
                // Each finding is put on its own line with an indented dash in front. Printing
                // goes ahead only if the user presses OK; Cancel, or closing the box, returns
                // false.
                var msgResult = MessageBox.Show(string.Format("Внимание! Программа выявила следующие проблемы, которые рекомендуется исправить (возможно, для этого потребуется изменить настройки драйвера принтера) перед тем как печатать справку:\n\n{0}\n\nПередать задание на печать в любом случае?",
                    string.Join("\n", warnings.Select(w => string.Format("   - {0}", w)).ToArray())), "Печать справки", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                return (msgResult == MessageBoxResult.OK);
            }

            return true;
        }
    }
}

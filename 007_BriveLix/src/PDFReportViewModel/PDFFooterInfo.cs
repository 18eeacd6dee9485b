/*
 * Declares an empty internal class that has no members or behavior.
 */
namespace BriveLix.PDFReportViewModel
{
    class PDFFooterInfo
    {
    }
}

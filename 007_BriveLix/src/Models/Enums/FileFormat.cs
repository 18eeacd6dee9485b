/*
 * Two file formats whose member names match the xlsx and pdf extensions.
 */
namespace BriveLix.Models.Enums
{
    public enum FileFormat
    {
        xlsx,
        pdf,
    }
}

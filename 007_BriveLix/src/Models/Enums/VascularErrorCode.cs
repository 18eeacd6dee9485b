/*
 * Seven error codes, valued 0 to 6 by declaration order.
 */
namespace BriveLix.Models.Enums
{
    public enum VascularErrorCode
    {
        ER11,
        ER12,
        ER13,
        ER15,
        E21,
        E23,
        E25,
    }
}

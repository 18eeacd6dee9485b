/*
 * Three gender choices, valued 0, 1 and 2 by order.
 */
namespace BriveLix.Models.Enums
{
    public enum Gender
    {
        Male,
        Female,
        Other,
    }
}

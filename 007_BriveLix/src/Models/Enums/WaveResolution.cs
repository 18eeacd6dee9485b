/*
 * Wave resolution codes with explicit values, so reordering members keeps each number unchanged.
 */
namespace BriveLix.Models.Enums
{
    public enum WaveResolution
    {
        None = 0,
        CBP_Low_resolution  = 1,
        CBP_Full_resolution = 2,
        PWV_Full_resolution = 3,
        CalCBP              = 4,
        CBP_Mini_resolution = 5,
    }
}

/*
 * Holds a process-wide flag that the five-schedule decoder sets from bit 6.
 */
namespace ZENRANIX
{
    public static class SW_AllReminder
    {
        public static bool BiOn = false;

        public static bool GetBiOn()
        {
            return BiOn;
        }
    }
}

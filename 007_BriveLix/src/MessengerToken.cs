/*
 * Guid tokens created once per process start, for both sides of a messenger registration and send,
 * so only matching listeners receive a message.
 */
using System;                       

namespace BriveLix
{
    public class MessengerToken
    {
        public static Guid OfficeVascularMeasureViewMeasure { get; set; } = Guid.NewGuid();
        public static Guid OfficeVascularMeasureViewClose   { get; set; } = Guid.NewGuid(); 
        public static Guid OfficeIMeasureViewMeasure        { get; set; } = Guid.NewGuid();
        public static Guid OfficeIMeasureViewClose          { get; set; } = Guid.NewGuid();
    }
}

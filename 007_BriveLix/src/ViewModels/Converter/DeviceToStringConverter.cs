/*
 * Builds a display label for a device kind from two lookup tables in ConnectionHelper. The device
 * table is indexed by the enum's own integer value, and the generation table by a fixed generation
 * number chosen in each case. Most cases add a generation and a mode suffix, the Home variants add
 * only a padded mode text, and any kind not listed falls back to the bare device name.
 */
using System;
using System.Windows.Data;
using static BriveLix.ConnectionHelper;

namespace BriveLix.ViewModels.Converter
{
    public class DeviceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((DeviceEnum)value)
            {
                // None returns a fixed text before any lookup, so it needs no entry in either
                // table.
                case DeviceEnum.None:
                    return "Unknown";
                case DeviceEnum.TalleTixO3_I_7Days:
                    return DeviceDictionary[(int)value] + GenerationDictionary[1] + "Home Mode";
                case DeviceEnum.TalleTixO3_I:
                    return DeviceDictionary[(int)value] + GenerationDictionary[1] + "ABPM Mode";
                case DeviceEnum.TalleTixO3_I_Manual:
                    return DeviceDictionary[(int)value] + GenerationDictionary[1] + "Casual Mode";
                case DeviceEnum.TalleTixO3_II:
                    return DeviceDictionary[(int)value] + GenerationDictionary[2] + "ABPM Mode";
                case DeviceEnum.TalleTixO3_II_Manua:
                    return DeviceDictionary[(int)value] + GenerationDictionary[2] + "Manual Mode";
                case DeviceEnum.TalleTixHome_Diagnostic:
                    return DeviceDictionary[(int)value] + " Diagnostic Mode ";
                case DeviceEnum.TalleTixHome:
                    return DeviceDictionary[(int)value] + " Usual Mode ";
                case DeviceEnum.TalleTixHomeA_Diagnostic:
                    return DeviceDictionary[(int)value] + " Diagnostic Mode ";
                case DeviceEnum.TalleTixHomeA:
                    return DeviceDictionary[(int)value] + " Usual Mode ";
                case DeviceEnum.Office_II:
                    return DeviceDictionary[(int)value] + GenerationDictionary[2];
                // Only this kind puts the generation text first, joined to the device name by a
                // space.
                case DeviceEnum.TalleTixOffice_Vasculr:
                    return GenerationDictionary[0] + " " + DeviceDictionary[(int)value];

            }
            return DeviceDictionary[(int)value];
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Windows.Data;
using static BriveLix.ConnectionHelper;

namespace BriveLix.ViewModels.Converter
{
    public class DeviceToStringConverter : IValueConverter
    {
        /// <summary>
        /// Builds the label from DeviceDictionary, keyed by the enum's int, plus
        /// GenerationDictionary entries 0, 1 or 2 and a mode suffix. None never touches the
        /// dictionaries.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((DeviceEnum)value)
            {
                case DeviceEnum.None:
                    return "Unknown";
                case DeviceEnum.TalleTixO3_I_7Days:
                    string device7 = DeviceDictionary[(int)value] + GenerationDictionary[1] + "Home Mode";
                    return device7;
                case DeviceEnum.TalleTixO3_I:
                    string device1 = DeviceDictionary[(int)value] + GenerationDictionary[1] + "ABPM Mode";
                    return device1;
                case DeviceEnum.TalleTixO3_I_Manual:
                    string device2 = DeviceDictionary[(int)value] + GenerationDictionary[1] + "Casual Mode";
                    return device2;
                case DeviceEnum.TalleTixO3_II:
                    string device3 = DeviceDictionary[(int)value] + GenerationDictionary[2] + "ABPM Mode";
                    return device3;
                case DeviceEnum.TalleTixO3_II_Manua:
                    string device4 = DeviceDictionary[(int)value] + GenerationDictionary[2] + "Manual Mode";
                    return device4;
                case DeviceEnum.TalleTixHome_Diagnostic:
                    string device5 = DeviceDictionary[(int)value] + " Diagnostic Mode ";
                    return device5;
                case DeviceEnum.TalleTixHome:
                    string device6 = DeviceDictionary[(int)value] + " Usual Mode ";
                    return device6;
                case DeviceEnum.TalleTixHomeA_Diagnostic:
                    string device8 = DeviceDictionary[(int)value] + " Diagnostic Mode ";
                    return device8;
                case DeviceEnum.TalleTixHomeA:
                    string device9 = DeviceDictionary[(int)value] + " Usual Mode ";
                    return device9;
                case DeviceEnum.Office_II:
                    string device10 = DeviceDictionary[(int)value] + GenerationDictionary[2];
                    return device10;
                case DeviceEnum.TalleTixOffice_Vasculr:
                    // Only here does the generation come first, with a space between.
                    string device11 = GenerationDictionary[0] + " " + DeviceDictionary[(int)value];
                    return device11;

            }
            // Members without a case get the bare dictionary name.
            return DeviceDictionary[(int)value];
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Converts a bound code string to display text through the GetNoteFromCode string extension; the
 * value must be a string or null, or the cast throws.
 */
using System;
using System.Windows.Data;

namespace BriveLix.ViewModels.Converter
{
    public class CodeArrayToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((string)value).GetNoteFromCode();
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }


}

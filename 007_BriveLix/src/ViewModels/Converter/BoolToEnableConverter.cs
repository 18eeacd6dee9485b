/*
 * Turns a bound bool into a WPF Visibility: true shows the element, and false collapses it so it
 * also takes no layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;

namespace BriveLix.ViewModels.Converter
{
    internal class BoolToEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes the cast throw.
            if ((bool)value) return Visibility.Visible;
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

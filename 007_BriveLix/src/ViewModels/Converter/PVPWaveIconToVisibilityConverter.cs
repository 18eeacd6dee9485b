/*
 * Decides whether the wave icon shows, based on a bound status text. Null, empty, whitespace or
 * non-string input keeps it Visible, and text with an uppercase E anywhere collapses it. The test
 * is case-sensitive, so a lowercase e keeps the icon.
 */
using System;
using System.Windows;
using System.Windows.Data;
using BriveLix.Models.DataBase;

namespace BriveLix.ViewModels.Converter
{
    class PVPWaveIconToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var emo = value as string;
            if (string.IsNullOrWhiteSpace(emo)) return Visibility.Visible;
            else if (emo.Contains("E") || emo.Contains("ER"))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

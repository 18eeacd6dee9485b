/*
 * Returns one shared wave image, loaded once from resources into a static field, when the bound
 * PVP wave list has entries, and null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using BriveLix.Models.DataBase;

namespace BriveLix.ViewModels.Converter
{
    public class PVPWaveToBitmapConverter : IValueConverter
    {
        public static BitmapSource Wave = Properties.Resources.PVP_wave2S.BitmapToImageSource();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<PVPWave> wave = (List<PVPWave>)value;
            // A null list makes the lifted comparison false, which gives null.
            if (wave?.Count > 0) return Wave;
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * WPF value converters for bindings. UnixTimeFormatingConverter formats a Unix-seconds long or a
 * DateTimeOffset as text, choosing date, time or date-time by the converter parameter. Sentinel
 * longs map to "---" or to localized average and day labels instead of a date. The two Option
 * converters test flags named in the parameter and return a bool or a Visibility. Every
 * ConvertBack throws NotImplementedException, so these converters work only in one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BriveLix.Models.Enums;
using BriveLix.Services;

namespace BriveLix.ViewModels.Converter
{
    /// <summary>
    /// Unix時間をフォーマット
    /// 引数：フォーマットの種類
    /// </summary>
    public class UnixTimeFormatingConverter : IValueConverter
    {
        /// <summary>
        /// The sentinels lie far below any real measurement time. SevenDay_Average equals
        /// MinValidUnixTime, and the day and night averages sit one and two below it.
        /// </summary>
        public const long MinValidUnixTime = -29000000000;
        public const long SevenDay_Average = -29000000000;
        public const long SevenDay_DayAverage = -29000000001;
        public const long SevenDay_NightAverage = -29000000002;
        /// <summary>
        /// Base for day labels: SevenDay_DayN minus n, for n from 1 to 999, is shown as day n.
        /// </summary>
        public const long SevenDay_DayN = -40000000000;

        public const string FormatToDate = "Date";
        public const string FormatToTime = "Time";
        public const string FormatToDateTime = "DateTime";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTimeOffset time;
            switch (value)
            {
                case long unixTime:
                    switch (unixTime)
                    {
                        // The Unix-seconds value of DateTimeOffset.MinValue, the time
                        // TypeConvertor gives to summary rows, is shown as "---".
                        case -62135596800:
                            return "---";
                        case SevenDay_NightAverage:
                        case SevenDay_DayAverage:
                        case SevenDay_Average:
                            switch (unixTime)
                            {
                                case SevenDay_Average:
                                    return LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average");
                                case SevenDay_DayAverage:
                                    return LocalizeHelper.GetLocalizedValue<string>("SevenDay_DayAverage");
                                case SevenDay_NightAverage:
                                    return LocalizeHelper.GetLocalizedValue<string>("SevenDay_NightAverage");
                            }
                            break;
                    }
                    // The bounds are exclusive, so SevenDay_DayN - 3 = -40000000003 passes 3 to
                    // the localized SevenDay_DayX format.
                    if (unixTime > (SevenDay_DayN - 1000) && unixTime < SevenDay_DayN)
                        return string.Format(LocalizeHelper.GetLocalizedValue<string>("SevenDay_DayX") ,-(unixTime - SevenDay_DayN));
                    // Every other long is read as seconds since the Unix epoch in UTC.
                    time = DateTimeOffset.FromUnixTimeSeconds(unixTime);
                    break;
                case DateTimeOffset dateTimeOffset:
                    time = dateTimeOffset;
                    break;
                default:
                    // Values that are neither long nor DateTimeOffset, including null and int,
                    // throw.
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
            // A null or unknown parameter falls through to the date format.
            switch ( parameter as string)
            {
                case FormatToTime:
                    return time.GetFormatedTimeString();
                case FormatToDateTime:
                    return time.GetFormatedDateTimeString();
                case FormatToDate:
                default:
                    return time.GetFormatedDateString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(Option), typeof(bool))]
    public class OptionToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retBool = false;
            // The parameter may name several flags separated by '|', which are OR-ed together.
            // "AFIB|CBP" gives true when either flag is set, and any unknown name throws.
            foreach (string c in ((string)parameter).Split('|'))
            {
                switch (c.Trim())
                {
                    case "AFIB":
                        retBool |= ((Option)value).HasFlag(Option.AFIB);
                        break;
                    case "CBP":
                        retBool |= ((Option)value).HasFlag(Option.CBP);
                        break;
                    case "PWV":
                        retBool |= ((Option)value).HasFlag(Option.PWV);
                        break;
                    case "ABI":
                        retBool |= ((Option)value).HasFlag(Option.ABI);
                        break;
                    default:
                        throw new Exception($"Wrong parameter: {parameter}");
                }
            }
            return retBool;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(Option), typeof(Visibility))]
    public class OptionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Takes exactly one flag name with no '|' splitting. A set flag gives Visible;
            // otherwise Collapsed, so the element takes no layout space.
            switch ((string)parameter)
            {
                case "AFIB":
                    return ((Option)value).HasFlag(Option.AFIB) ? Visibility.Visible : Visibility.Collapsed;
                case "CBP":
                    return ((Option)value).HasFlag(Option.CBP) ? Visibility.Visible : Visibility.Collapsed;
                case "PWV":
                    return ((Option)value).HasFlag(Option.PWV) ? Visibility.Visible : Visibility.Collapsed;
                case "ABI":
                    return ((Option)value).HasFlag(Option.ABI) ? Visibility.Visible : Visibility.Collapsed;
                default:
                    throw new Exception($"Wrong parameter: {parameter}");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

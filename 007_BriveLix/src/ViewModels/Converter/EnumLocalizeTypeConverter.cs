/*
 * Enum type converter whose string output is a localized label. It uses the Description of a
 * LocalizeAttribute on the member when that text is present and non-empty. Otherwise it asks
 * LocalizeHelper for a string keyed by the member name. Non-string targets go to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using BriveLix.Models.Attributes;

namespace BriveLix.ViewModels.Converter
{

    /// <summary>
    /// ViewModels.Converter.EnumLocalizeTypeConverter
    /// </summary>
    public class EnumLocalizeTypeConverter : EnumConverter
    {
        public EnumLocalizeTypeConverter(Type type)
            : base(type)
        {

        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))            
            {
                return ConvertTo(value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Public and static so code outside a type descriptor can get the same label; null, or a
        /// value without a matching named field, yields an empty string.
        /// </summary>
        public static string ConvertTo(object value)
        {
            if (value != null)
            {
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    var attributes = (LocalizeAttribute[])fi.GetCustomAttributes(typeof(LocalizeAttribute), false);
                    return (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description)) ? attributes[0].Description : LocalizeHelper.GetLocalizedValue<string>(value.ToString());
                }
            }

            return string.Empty;
        }
    }

}

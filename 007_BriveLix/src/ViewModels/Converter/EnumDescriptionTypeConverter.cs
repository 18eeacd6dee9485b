/*
 * Enum type converter that, when asked for a string, shows a member's DescriptionAttribute text if
 * it is non-empty and the member name otherwise; other target types go to the standard
 * EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace BriveLix.ViewModels.Converter
{
  /// <summary>
  /// ViewModels.Converter.EnumDescriptionTypeConverter
  /// </summary>
  public class EnumDescriptionTypeConverter : EnumConverter
  {
    public EnumDescriptionTypeConverter(Type type)
        : base(type)
    {

    }
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        if (value != null)
        {
          FieldInfo fi = value.GetType().GetField(value.ToString());
          // A value that is not one named member, such as an undefined number or combined flags,
          // has no field and ends as an empty string.
          if (fi != null)
          {
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
          }
        }

        return string.Empty;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}

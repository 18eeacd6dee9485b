/*
 * Markup extension that returns every value of an enum type as an array, for use as a list source
 * in XAML. EnumType accepts only an enum or a nullable enum and throws for any other type;
 * ProvideValue throws while it is unset.
 */
using System;
using System.Windows.Markup;

namespace BriveLix.ViewModels.Extensions
{
    /// <summary>
    /// https://stackoverflow.com/questions/4965208/enum-values-as-datasource-for-wpf-combobox
    /// ComboBox use enum show local string
    /// </summary>
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;
        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    this._enumType = value;
                }
            }
        }

        public EnumBindingSourceExtension() { }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            // For a nullable type, the array gets one extra leading slot. The array is of the
            // plain enum type, so that slot holds the enum's zero value. For three members the
            // result has four entries, with the members at indexes one to three.
            if (actualEnumType == this._enumType)
                return enumValues;

            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}

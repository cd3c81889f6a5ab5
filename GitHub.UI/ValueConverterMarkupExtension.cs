using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace GitHub.UI
{
    /// <summary>
    /// A value converter that XAML can use as a markup extension ({ui:SomeConverter}) without
    /// declaring it as a resource. Every use shares one instance per converter type.
    /// </summary>
    public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter
        where T : class, new()
    {
        static T converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return converter ?? (converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

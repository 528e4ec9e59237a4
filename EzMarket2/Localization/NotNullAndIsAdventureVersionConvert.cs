using System;
using System.Globalization;
using System.Windows.Data;

namespace EzMarket.Localization
{
    /// <summary>
    /// True when the bound value is there: not null and, for text, not empty.
    /// </summary>
    public class NotNullAndIsAdventureVersionConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && !(value is string && ((string)value).Length == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket.Utils
{
    /// <summary>
    /// Turns a bound number into a uniform CornerRadius, optionally scaled by the converter
    /// parameter. For example, value 10 with parameter "0.5" gives 5 on all four corners.
    /// </summary>
    public class CornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Parse a string
            double doubleValue = double.Parse(value.ToString());

            // Change this value using the parameter
            if (parameter != null)
            {
                // The parameter is written in XAML, so it is read with the invariant culture.
                doubleValue *= double.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Return a CornerRadius
            return new CornerRadius(doubleValue);
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

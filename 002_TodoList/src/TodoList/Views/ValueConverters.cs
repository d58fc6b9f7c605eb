/*
 * Value converters for XAML bindings that turn strings or booleans into Visibility, collapsing the
 * element rather than hiding it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TodoList.Views
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty, whitespace-only and non-string values all collapse the element.
            return string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a two-way binding that writes back through this converter throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shared instance that can be referenced instead of constructing a new converter.
        /// </summary>
        public static readonly StringToVisibilityConverter Instance = new StringToVisibilityConverter();
    }

    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boolean true, including null, collapses the element.
            return value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible gives true; Hidden, Collapsed and non-Visibility values give false.
            return value is Visibility v && v == Visibility.Visible;
        }

        public static readonly BooleanToVisibilityConverter Instance = new BooleanToVisibilityConverter();
    }
}

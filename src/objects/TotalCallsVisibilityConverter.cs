using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NiftyHelper.objects
{
    /// <summary>
    /// Hides a row's call count while TotalCallsVisibility is -1, which the settings page saves when
    /// "show call counts" is not ticked.
    /// </summary>
    public class TotalCallsVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value == -1 ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorteZa.Helpers.Converters
{
    /// <summary>
    /// Turns IsBanned into the caption of the ban button: the action it will take, not the
    /// current state. One-way only.
    /// </summary>
    public class IsBannedToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? "Убрать из черного списка" : "Добавить в черный список";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

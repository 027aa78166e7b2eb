using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorteZa.Helpers.Converters
{
    /// <summary>
    /// Turns IsBanned into the icon of the ban button in the ban panel: the unban icon for a
    /// banned user, the ban icon otherwise. One-way only.
    /// </summary>
    public class IsBannedToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true
                ? ImageSource.FromResource("TorteZa.Images.icons.user_unban.png")
                : ImageSource.FromResource("TorteZa.Images.icons.user_ban.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

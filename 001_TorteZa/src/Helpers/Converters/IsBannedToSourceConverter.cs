using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorteZa.Helpers.Converters
{
    /// <summary>
    /// Turns IsBanned into the icon of the header button that opens the ban panel. Like the
    /// favourite star beside it, the icon shows the state: the ban icon for a banned user, the
    /// complain icon otherwise. One-way only.
    /// </summary>
    public class IsBannedToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true
                ? ImageSource.FromResource("TorteZa.Images.icons.user_ban.png")
                : ImageSource.FromResource("TorteZa.Images.icons.user_complain.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

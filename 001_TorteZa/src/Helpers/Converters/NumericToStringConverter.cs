using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorteZa.Helpers.Converters
{
    /// <summary>
    /// Two-way converter between a number (or a string holding one) and the text of a numeric
    /// editor. Empty text gives null, an unanswered question; text that is not a whole number
    /// leaves the source unchanged.
    /// </summary>
    public class NumericToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string)?.Trim();
            if (string.IsNullOrEmpty(text)) return null;
            int number;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return Binding.DoNothing;
            // The questionnaire answers are strings, so they get the text as typed.
            return targetType == typeof(string) ? (object)text : number;
        }
    }
}

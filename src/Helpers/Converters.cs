using System.Globalization;

namespace SaccoMobileApp.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !(value is bool b && b);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !(value is bool b && b);
    }

    /// <summary>
    /// Non-blank text is true; null, blank text and other values are false.
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !string.IsNullOrWhiteSpace(value as string);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => null;
    }

    /// <summary>
    /// A guarantor's approval status to its colour: approved green, rejected red, anything else
    /// (pending) orange.
    /// </summary>
    public class StatusColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (value as string)?.Trim().ToLowerInvariant() switch
            {
                "approved" or "accepted" => Colors.Green,
                "rejected" or "declined" => Colors.Red,
                _ => Colors.Orange
            };

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => null;
    }

    /// <summary>
    /// A Sacco's base64 logo to an image; blank or undecodable text gives no image.
    /// </summary>
    public class Base64ImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                var bytes = System.Convert.FromBase64String(value as string ?? string.Empty);
                return bytes.Length == 0 ? null : ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => null;
    }
}

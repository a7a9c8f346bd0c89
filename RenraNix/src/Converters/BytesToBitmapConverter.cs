/*
 * Builds a WPF BitmapImage from a string in which each character holds one byte of encoded image
 * data. The string "default" instead loads a bundled default icon.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenraNix.Converters;

public class BytesToBitmapConverter : IValueConverter
{
    #region Public

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null yields null. Any other value that is not a string, or any target type other than
        // ImageSource, throws NotSupportedException.
        if (value == null)
        {
            return null;
        }
        else if (value is string bytesString && targetType == typeof(ImageSource))
        {
            if (bytesString.Equals("default"))
            {
                var biDown = new BitmapImage();
                biDown.BeginInit();
                // The relative URI is resolved against the application's resources, and
                // IgnoreColorProfile makes decoding ignore any embedded colour profile.
                biDown.UriSource = new Uri("/Assets/DefaultApp.ico", UriKind.Relative);
                biDown.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                biDown.EndInit();
                return biDown;
            }

            var bytes = bytesString.ToCharArray();
            var toByteArr = new byte[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                toByteArr[i] = (byte)bytes[i];
            }

            var image = new BitmapImage();
            var byteArr = new MemoryStream(toByteArr);
            // The stream is attached between BeginInit and EndInit, and the image is decoded from
            // it when EndInit runs.
            image.BeginInit();
            image.StreamSource = byteArr;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.EndInit();
            return image;
        }

        throw new NotSupportedException();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion Public
}

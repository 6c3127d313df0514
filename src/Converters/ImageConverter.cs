/*
 * Binding converter that passes any non-null value through and turns null into the placeholder
 * cover image from the application's resources.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace DalveVan.UI.Converters
{
    public class ImageConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each null conversion makes a new BitmapImage from the relative resource URI.
            if (value != null)
            {
                return value;
            }
            else
            {
                // Return default image.
                return new BitmapImage(new Uri(@"/DalveVan.UI;component/Images/no_cover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Returns the value unchanged, so a two-way binding writes back exactly what the target
        /// holds.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}

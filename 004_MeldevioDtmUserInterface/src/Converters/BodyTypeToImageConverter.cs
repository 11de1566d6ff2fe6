/*
 * Turns a BodyType enum value into a relative image path string, so a WPF binding can show the
 * picture that matches a device body. Conversion runs one way only: the path cannot be turned back
 * into a BodyType.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Meldevio.Device.Dtm.Enums;

namespace Meldevio.Dtm.UserInterface.Converters
{
    public class BodyTypeToImageConverter: IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Casting a null or non-BodyType value throws here, because nothing catches it.
            var bodyType = (BodyType) value;
            switch (bodyType)
            {
                case BodyType.E:
                    return "..\\Images\\MELDEVIO_E.png";
                case BodyType.D:
                    return "..\\Images\\MELDEVIO_D.png";
                case BodyType.Dn:
                    return "..\\Images\\MELDEVIO_Dn.png";
                case BodyType.K:
                    return "..\\Images\\MELDEVIO_K.png";
                case BodyType.Kn:
                    return "..\\Images\\MELDEVIO_Kn.png";
                case BodyType.P_Pi:
                    return "..\\Images\\MELDEVIO_P_Pi.png";
                case BodyType.T_Ti:
                    return "..\\Images\\MELDEVIO_T_Ti.png";
                // Selreno is the one case whose file name does not follow its enum name; it uses
                // the W image.
                case BodyType.Selreno:
                    return "..\\Images\\MELDEVIO_W.png";
                // Any other BodyType value gives null, so the binding gets no image path.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that writes the path back would throw here.
            throw new NotImplementedException();
        }

        #endregion
    }
}

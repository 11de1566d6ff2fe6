/*
 * Combines two bound values, a DeviceId and a bool flag, into one fixed device-type name for
 * display in WPF. Each known id maps to a pair of names, and the flag picks one of them. Bad input
 * and unknown ids both give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Shared.Enums;

namespace Meldevio.Dtm.UserInterface.Converters
{
    public class GetDeviceTypeNameConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] must be a DeviceId and values[1] a bool. A short array, a null or a
                // wrong type throws, and the catch below turns that into null.
                var deviceId = (DeviceId)values[0];
                var isUniversal = (bool)values[1];
                switch (deviceId)
                {
                    case DeviceId.PhE02:
                    // PhE02 and PhE04 share both names; the flag alone picks between them.
                    case DeviceId.PhE04:
                        return isUniversal ? @"ПИ-001-УПЕ" : @"ПИ-001-ПЕ";
                    // PhE01 and PhE03 likewise share one pair of names, chosen by the flag.
                    case DeviceId.PhE01:
                    case DeviceId.PhE03:
                        return isUniversal ? @"ПИ-001-УПС" : @"ПИ-001-ПС";
                    // Pi002 has a single name whatever the flag says.
                    case DeviceId.Pi002:
                        return @"ПИ-001-УП";
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Names are never parsed back into an id and flag, so a two-way binding would throw.
            throw new NotImplementedException();
        }

        #endregion
    }
}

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
            // Fewer than two values, a null, or a value of the wrong type all land in the catch
            // and give null instead of an exception.
            try
            {
                var deviceId = (DeviceId)values[0];
                var refCond = (bool)values[1];
                switch (deviceId)
                {
                    case DeviceId.PE:
                    // PE and PEU share both names; the flag alone picks between them.
                    case DeviceId.PEU:
                        return refCond ? @"ПИ-001-УПЕ" : @"ПИ-001-ПЕ";
                    case DeviceId.PS:
                    case DeviceId.PSU:
                        return refCond ? @"ПИ-001-УПС" : @"ПИ-001-ПС";
                    // PU has a single name whatever the flag says.
                    case DeviceId.PU:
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
            throw new NotImplementedException();
        }

        #endregion
    }
}

/*
 * Backs a password entry field: Value holds the parsed unsigned number, PasswordValueInput holds
 * the text being edited, and the IDataErrorInfo indexer validates that text. Validation has a side
 * effect, because a text that parses to 1 or more is stored into the numeric value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Meldevio.Device.Dtm
{
    public partial class PasswordInput : INotifyPropertyChanged, IDataErrorInfo
    {
        private uint _passwordValue;
        private string _passwordValueInput;

        public event PropertyChangedEventHandler PropertyChanged;

        public uint Value
        {
            get
            {
                return _passwordValue;
            }
            set
            {
                // Setting Value rewrites the text but raises no PropertyChanged notification.
                _passwordValue = value;
                _passwordValueInput = _passwordValue.ToString();
            }
        }

        public string PasswordValueInput
        {
            get
            {
                return _passwordValueInput;
            }
            set
            {
                _passwordValueInput = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PasswordValueInput"));
            }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "PasswordValueInput":
                        {
                            uint passwordValue;
                            // Parses with the invariant culture. For example, "42" is stored, "0"
                            // is rejected as below 1, and "-5" or "abc" fail to parse; every
                            // rejected text leaves Value unchanged.
                            if (!UInt32.TryParse(PasswordValueInput, NumberStyles.Integer, CultureInfo.InvariantCulture, out passwordValue))
                                result = "Входными данными может являться только целое число без знака.";
                            else if (passwordValue < 1)
                                result = "Значение не может быть меньше 1.";
                            else
                                _passwordValue = passwordValue;
                        }
                        break;
                    default:
                        break;
                }

                return result;
            }
        }

        public string Error { get; }

        #endregion
    }
}

/*
 * Binds an unsigned assembly number to a UI through its text form and validates that text. Setting
 * Value writes its decimal string into AssemblyNumberValueInput, which raises PropertyChanged.
 * When the indexer is queried for that column, valid text is parsed and copied back into the
 * numeric field. Valid text is an unsigned integer no larger than a 24-bit maximum.
 */
using System.ComponentModel;
using System.Globalization;

namespace Meldevio.Device.Dtm
{
    public class AssemplyNumberInput : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Private Parameters

        private uint _assemblyNumberValue;
        private string _assemblyNumberValueInput;

        #endregion

        #region Public Parameters

        public event PropertyChangedEventHandler PropertyChanged;

        public uint Value
        {
            get { return _assemblyNumberValue; }
            // Assigning Value also refreshes the text form, so the bound text and its change
            // notification stay in step with the number.
            set { _assemblyNumberValue = value; AssemblyNumberValueInput = _assemblyNumberValue.ToString(); }
        }

        public string AssemblyNumberValueInput
        {
            get { return _assemblyNumberValueInput; }
            set { _assemblyNumberValueInput = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AssemblyNumberValueInput")); }
        }

        #endregion

        #region Public Functions

        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "AssemblyNumberValueInput")
                {
                    uint parsedNumber;
                    // NumberStyles.Integer allows leading and trailing whitespace and a sign, so "
                    // 42 " parses to 42. Null, "abc", "-5" and text above uint.MaxValue all fail
                    // here.
                    if (!uint.TryParse(AssemblyNumberValueInput, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedNumber))
                    {
                        result = "Входными данными может являться только целое число без знака.";
                        return result;
                    }
                    // Values up to and including 16777215 (2^24 - 1) pass, and anything larger is
                    // rejected.
                    if (parsedNumber > 16777215)
                    {
                        result = "Значение не может быть больше 16777215 (24-битного числа).";
                        return result;
                    }
                    // The number is stored only after both checks pass, without an event. For
                    // example, "16777216" leaves the previous value unchanged.
                    _assemblyNumberValue = parsedNumber;
                }
                return result;
            }
        }

        public string Error
        {
            get { return null; }
        }

        #endregion
    }
}

using Shared;
using System;
using System.Globalization;

namespace Meldevio.Device.Dtm
{
    public class DoubleInput : ViewModelBase
    {
        private double _value;
        private string _input;
        private Func<double, string> _validator;

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // The text is written with the invariant culture, so it parses again under
                // InvariantCulture in Validate; for example 21,5 becomes "21.5".
                this.Input = value.ToString(CultureInfo.InvariantCulture);
            }
        }
        public string Input
        {
            get
            {
                return _input;
            }
            set
            {
                SetAndNotifyProperty(ref _input, value);
            }
        }

        /// <summary>
        /// Only the "Input" property is checked. Text that is not a double is rejected before any
        /// validator runs, and Value is left unchanged.
        /// </summary>
        public override string Validate(string property)
        {
            string validationResult = null;
            if (property == "Input")
            {
                double newValue;
                if (!double.TryParse(this.Input, NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
                {
                    return "Входными данными может являться только число типа double.";
                }
                // When a validator is set, its result is returned, and _value is updated from the
                // parsed text only when the validator accepts it (returns null).
                if (_validator != null)
                {
                    validationResult = _validator(newValue);
                }
                if (validationResult == null)
                {
                    _value = newValue;
                }
            }
            return validationResult;
        }

        public void SetValidator(Func<double, string> validator)
        {
            _validator = validator;
        }
    }
}

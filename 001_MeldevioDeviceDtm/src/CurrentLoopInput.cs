#region Using
using System.ComponentModel;
using System.Globalization;
#endregion

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Возвращает значение токовой петли.
    /// </summary>
    public class CurrentLoopInput : INotifyPropertyChanged, IDataErrorInfo
    {
        private float _setCurrentLoopValue;
        private string _setCurrentLoopValueInput;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Возвращает значение токовой петли.
        /// </summary>
        public float SetCurrentLoopValue
        {
            get { return _setCurrentLoopValue; }
            set
            {
                _setCurrentLoopValue = value;
                // The text is written with the invariant culture, so it parses back through the
                // indexer, and through the property, so the view is notified.
                SetCurrentLoopValueInput = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Возвращает строковое значение ввода пользователя в ToolBar компоненте.
        /// </summary>
        public string SetCurrentLoopValueInput
        {
            get { return _setCurrentLoopValueInput; }
            set
            {
                _setCurrentLoopValueInput = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SetCurrentLoopValueInput"));
            }
        }

        /// <summary>
        /// Метод проверки правильности ввода пользователя.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                string error = null;
                switch (columnName)
                {
                    case nameof(SetCurrentLoopValueInput):
                        // Parsing uses the invariant culture, so "12.5" is accepted and "12,5" is
                        // rejected. Null or empty text also fails here. Column names other than
                        // this one always get no error.
                        if (!float.TryParse(SetCurrentLoopValueInput, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out var setCurrentLoopValue))
                        {
                            error = "Входными данными может являться только число типа float.";
                            // Leaves the switch so that the range check never runs on a value that
                            // failed to parse.
                            break;
                        }
                        // Both bounds are inclusive: 4 and 20 pass, 3.99 and 20.01 fail. Only an
                        // accepted value overwrites the stored number; a rejected one leaves the
                        // previous value in place.
                        if (setCurrentLoopValue < 4 || setCurrentLoopValue > 20)
                            error = "Значение тока не может быть меньше 4 мА или больше 20 мА.";

                        else _setCurrentLoopValue = setCurrentLoopValue;
                        break;
                }
                return error;
            }
        }
        public string Error { get; }
    }
}

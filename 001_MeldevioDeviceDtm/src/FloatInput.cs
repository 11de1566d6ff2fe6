#region Using
using System;
using System.ComponentModel;
using System.Globalization;
#endregion

namespace Meldevio.Device.Dtm
{
    /// <summary>
    /// Возвращает входное значение в <see cref="float"/>.
    /// </summary>
    public class FloatInput : INotifyPropertyChanged, IDataErrorInfo
    {
        private float _floatValue;
        private string _floatValueInput;
        private Func<float, string> _validator;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Возвращает значение <see cref="float"/>.
        /// </summary>
        public float Value
        {
            get { return _floatValue; }
            set
            {
                _floatValue = value;
                // The text is written with the invariant culture, so the invariant-culture parse
                // in the indexer reads it back; 1,5 becomes "1.5". This goes through the
                // property, so change notification is raised.
                FloatValueInput = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Возвращает строковое значение ввода пользователя в ToolBar компоненте.
        /// </summary>
        public string FloatValueInput
        {
            get { return _floatValueInput; }
            set
            {
                _floatValueInput = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FloatValueInput)));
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
                string ret = null;
                switch (columnName)
                {
                    case nameof(FloatValueInput):
                        // Null, empty or non-numeric text fails here, and the previous stored
                        // value is kept.
                        if (!float.TryParse(FloatValueInput, NumberStyles.Float, CultureInfo.InvariantCulture,
                            out float value))
                        {
                            ret = "Входными данными может являться только число типа float.";
                        }
                        else
                        {
                            // возвращаем сообщение вместо удачного результата проверки, если результат нам не нравится.
                            if (_validator != null)
                            {
                                // The validator returns null to accept a value, and any other
                                // string becomes the error shown. On rejection the break skips the
                                // store, so the stored number keeps its last accepted value.
                                ret = _validator.Invoke(value);
                                if (ret != null)
                                {
                                    break;
                                }
                            }

                            // сохранить введенное значение, если результат проверки нас устраивает
                            _floatValue = value;
                        }
                        break;
                }
                return ret;
            }
        }
        public string Error { get; }
        /// <summary>
        /// Метод установки валидатора.
        /// </summary>
        /// <param name="validator">Метод, возвращающий результат проверки.</param>
        public void SetValidator(Func<float, string> validator)
        {
            // Passing null removes the extra check, leaving only the parse. A new validator
            // applies from the next validation on and does not recheck the stored value.
            _validator = validator;
        }
    }
}

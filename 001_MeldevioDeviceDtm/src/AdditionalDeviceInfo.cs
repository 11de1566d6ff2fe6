/*
 * Holds descriptive text fields and a date for a device, and binds the date to a UI through a
 * dd.MM.yyyy text form. Setting Date writes the formatted text into DateInput, which raises
 * PropertyChanged. Validation through the string indexer goes the other way: when DateInput parses
 * and is valid, the parsed value is copied back into the date field. Tag, Description and Note are
 * plain properties and raise no notification.
 */
using System;
using System.ComponentModel;

namespace Meldevio.Device.Dtm
{
    public class AdditionalDeviceInfo : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Private Parameters

        private DateTime _date;
        private string _dateInput;

        #endregion

        #region Public Parameters

        public event PropertyChangedEventHandler PropertyChanged;

        public string Tag
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Note
        {
            get;
            set;
        }

        public DateTime Date
        {
            get { return _date; }
            // Only DateInput is announced to listeners, because DateInput's setter raises the
            // event; no event is raised for Date itself.
            set { _date = value; DateInput = _date.ToString("dd.MM.yyyy"); }
        }

        public string DateInput
        {
            get { return _dateInput; }
            set { _dateInput = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateInput")); }
        }

        #endregion

        #region Public Functions

        public string this[string columnName]
        {
            get
            {
                string result = null;
                // Only DateInput is validated; any other column name returns null and so counts as
                // valid.
                if (columnName == "DateInput")
                {
                    DateTime parsedDate;
                    // The text must match the exact pattern, such as "05.03.2021". A null
                    // DateInput, "5.3.2021" or "31.02.2021" fails here and yields the format
                    // message.
                    if (!DateTime.TryParseExact(DateInput, "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        result = "Формат даты должен быть дд.ММ.гггг!";
                    }
                    else
                    {
                        if (parsedDate.Year < 1900)
                        {
                            result = "Год не может быть меньше чем 1900.";
                        }
                        else
                        {
                            // A successful check updates the stored date as a side effect, without
                            // an event and without reformatting DateInput. Date therefore follows
                            // the text only once the indexer has been queried for "DateInput".
                            _date = parsedDate;
                        }
                    }
                }
                return result;
            }
        }

        public string Error
        {
            // Returning null reports no object-level error, so only the per-column message from
            // the indexer is shown.
            get { return null; }
        }

        #endregion
    }
}

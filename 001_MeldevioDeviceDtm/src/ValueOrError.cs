/*
 * Holds either a value or a non-empty error message. Because the error constructor rejects null or
 * empty text, a null Error means the value constructor was used.
 */
using System;

namespace Meldevio.Device.Dtm
{
    public class ValueOrError<T>
    {
        public T Value { get; }
        public string Error { get; }

        public ValueOrError(T value)
        {
            Value = value;
        }

        public ValueOrError(string error)
        {
            if (string.IsNullOrEmpty(error)) throw new ArgumentException(null, nameof(error));
            Error = error;
        }
    }
}

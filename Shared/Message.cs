#region Using
using System;
#endregion

namespace Shared
{
    /// <summary>
    /// Message.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Возвращает время сообщения.
        /// </summary>
        public DateTime TimeStamp { get; }

        /// <summary>
        /// Возвращает текст сообщения.
        /// </summary>
        public string MessageString { get; }

        /// <summary>
        /// Возвращает признак ошибки.
        /// </summary>
        public bool IsError { get; }

        /// <summary>
        /// Инициирует экземпляр класса Message.
        /// </summary>
        /// <param name="messageString">Текст сообщения.</param>
        /// <param name="isError">Признак ошибки.</param>
        public Message(string messageString, bool isError)
        {
            // Null or empty text throws, naming the parameter. Whitespace-only text is accepted.
            if (string.IsNullOrEmpty(messageString))
            {
                throw new ArgumentException(null, nameof(messageString));
            }

            // Local time is taken when the message is created, not when it is displayed.
            TimeStamp = DateTime.Now;
            MessageString = messageString;
            IsError = isError;
        }
    }
}

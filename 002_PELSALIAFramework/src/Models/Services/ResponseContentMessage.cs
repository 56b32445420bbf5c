/*
 * Wraps a service result of type T with a UTC creation time and optional message, warning and
 * error texts. It derives the result kind from those texts.
 */
using System;
using PELSALIA.Framework.Common;

namespace PELSALIA.Framework.Models.Services
{
    public class ResponseContentMessage<T>
    {
        public ResponseContentMessage()
        {
            // Both constructors set the timestamp, because the content constructor chains to this
            // one.
            TimestampUtc = DateTime.UtcNow;
        }

        public ResponseContentMessage(T content)
            : this()
        {
            this.Content = content;

        }
        public DateTime TimestampUtc { get; set; }

        public T Content { get; set; }

        public string Message { get; set; }
        public string WarningMessage { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error wins over warning, so with both texts set this returns Error. It returns Success
        /// only when both are null or empty, whatever Message holds.
        /// </summary>
        public MessageType MessageType { 
            get {
                if (!string.IsNullOrEmpty(this.ErrorMessage))
                {
                    return MessageType.Error;
                }

                if (!string.IsNullOrEmpty(this.WarningMessage))
                {
                    return MessageType.Warning;
                }

                return MessageType.Success;
            } 
        }
    }
}

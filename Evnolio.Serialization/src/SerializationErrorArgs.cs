/*
 * Packages the details of a failed conversion for a SerializationErrorHandler: the message, the
 * exception, the offending value, its intended type and a JSON rendering of that value, with
 * Handled starting as false.
 */
using System;

namespace Evnolio.Serialization
{
    public delegate void SerializationErrorHandler(object context, SeriazationErrorArgs args);

    public class SeriazationErrorArgs
    {
        public SeriazationErrorArgs(string message, Exception innerException, object value, Type destinationType)
        {
            Handled = false;
            Message = message;
            InnerException = innerException;
            Value = value;
            DestinationType = destinationType;

            // If DataSerializer.Serialize throws, the exception is dropped and Json stays null.
            try
            {
                Json = DataSerializer.Serialize(value);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Takes its Message from the exception's own message.
        /// </summary>
        public SeriazationErrorArgs(SerializationException ex, object value, Type destinationType)
            : this(ex.Message, ex, value, destinationType)
        {

        }

        public bool Handled { get; set; }

        public string Message { get; private set; }

        public Exception InnerException { get; private set;}

        public object Value { get; set; }

        public string Json { get; private set; }

        public Type DestinationType { get; private set; }
    }
}

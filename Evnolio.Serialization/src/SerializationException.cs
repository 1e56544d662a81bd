/*
 * Exception the deserializer raises, carrying a message and optionally the exception that caused
 * it.
 */
using System;

namespace Evnolio.Serialization
{
    public class SerializationException : Exception
    {
        public SerializationException(string message)
            : base(message)
        {

        }

        public SerializationException(string message, Exception e)
            : base(message, e)
        {

        }
    }
}

using System;

namespace Evnolio.Dynamo
{
    /// <summary>
    /// Exception thrown when a type is not supported.
    /// </summary>
    public class UnsupportedTypeException : Exception
    {
        /// <summary>
        /// Default constructor for creating an UnsupportedTypeException object
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="unsupportedType">Type that is not supported</param>
        public UnsupportedTypeException(string message, Type unsupportedType) : base(message)
        {
            // The type is kept apart from the message so callers can report or branch on the exact
            // unsupported type without parsing text. Null is stored as given.
            UnsupportedType = unsupportedType;
        }

        /// <summary>
        /// Gets the type that is not supported.
        /// </summary>
        public Type UnsupportedType { get; private set; }
    }
}

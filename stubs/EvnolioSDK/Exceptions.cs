// Stand-in of the Evnolio SDK's exceptions (Evnolio.SDK.Exceptions), thrown by the local store that replaces the service.
using System;

namespace Evnolio.SDK.Exceptions
{
    public class EvnolioException : Exception
    {
        public EvnolioException(string message) : base(message) { }
        public EvnolioException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>No user is signed in (the name keeps the SDK's spelling).</summary>
    public class UnathorizedException : EvnolioException
    {
        public UnathorizedException(string message) : base(message) { }
    }

    /// <summary>The signed-in user may not do this: a protected key, a locked key, a read-only project.</summary>
    public class ForbiddenException : EvnolioException
    {
        public ForbiddenException(string message) : base(message) { }
    }

    public class FatalException : EvnolioException
    {
        public FatalException(string message) : base(message) { }
    }

    public class ConnectionFailureException : EvnolioException
    {
        public ConnectionFailureException(string message) : base(message) { }
    }

    /// <summary>The service cannot be reached: the store folder does not exist.</summary>
    public class NetworkException : ConnectionFailureException
    {
        public NetworkException(string message) : base(message) { }
    }

    public class InvalidCredentialsException : EvnolioException
    {
        public InvalidCredentialsException(string message) : base(message) { }
    }

    public class UnsupportedCapabilityException : EvnolioException
    {
        public UnsupportedCapabilityException(string message) : base(message) { }
    }
}

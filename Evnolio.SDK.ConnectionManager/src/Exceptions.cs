using Evnolio.SDK.Exceptions;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Container only; the exception types are nested inside it, so callers name them as
    /// Exceptions.ProjectNotFoundException and so on.
    /// </summary>
    public class Exceptions
    {
        /// <summary>
        /// Common base for this module's recoverable errors, so callers can catch them apart from
        /// other EvnolioException types.
        /// </summary>
        public abstract class EvnolioCMException : EvnolioException
        {
            protected EvnolioCMException(string message)
                : base(message)
            {
            }
            protected EvnolioCMException(string message, System.Exception e)
                : base(message, e)
            {
            }
        }
        public class ProjectNotFoundException : EvnolioCMException
        {
            public ProjectNotFoundException()
                : base("Project not found.")
            {

            }
            public ProjectNotFoundException(string message)
                : base(message)
            {

            }
        }
        public class UserNotLoggedInException : EvnolioCMException
        {
            public UserNotLoggedInException()
                : base("User is not logged in.")
            {

            }
            public UserNotLoggedInException(string message)
                : base(message)
            {

            }
        }
        /// <summary>
        /// Derives from FatalException rather than EvnolioCMException, so a catch of EvnolioCMException
        /// does not take it.
        /// </summary>
        public class FatalCMException : FatalException
        {
            public FatalCMException(string message)
                : base(message)
            {

            }
        }
    }
}

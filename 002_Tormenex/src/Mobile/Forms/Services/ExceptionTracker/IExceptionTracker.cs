using System;

namespace Tormenex.Mobile.Forms.Services.ExceptionTracker
{
    /// <summary>
    /// Tracks unhandled exceptions.
    /// </summary>
    public interface IExceptionTracker
    {
        /// <summary>
        /// Tracks the specified exceptions.
        /// </summary>
        /// <param name="ex">Exceptions.</param>
        /// <param name="lineNumber">Line number in code where the exception occurred.</param>
        /// <param name="memberName">Method where the exceptions occurred.</param>
        void TrackException(Exception ex, long lineNumber = 0, string memberName = "");

        /// <summary>
        /// Tracks the specified exceptions.
        /// </summary>
        /// <param name="ex">Exceptions.</param>
        /// <param name="lineNumber">Line number in code where the exception occurred.</param>
        /// <param name="caller">Object which called the exceptions.</param>
        void TrackException(Exception ex, object caller, long lineNumber = 0, string memberName = "");

        /// <summary>
        /// Tracks the specified exceptions.
        /// </summary>
        /// <param name="ex">Exceptions.</param>
        /// <param name="caller">Type of the class which thrown the exceptions.</param>
        /// <param name="lineNumber">Line number in code where the exception occurred.</param>
        /// <param name="memberName">Method where the exceptions occurred.</param>
        void TrackException(Exception ex, Type caller, long lineNumber = 0, string memberName = "");

        /// <summary>
        /// Tracks the specified exceptions.
        /// </summary>
        /// <param name="identifier">Unique identifier of the error - like an ID number.</param>
        /// <param name="ex">Exceptions.</param>
        /// <param name="caller">Type of the class which thrown the exceptions.</param>
        /// <param name="lineNumber">Line number in code where the exception occurred.</param>
        /// <param name="memberName">Method where the exceptions occurred.</param>
        void TrackException(string identifier, Exception ex, Type caller = null, long lineNumber = 0, string memberName = "");
    }
}

using System;

namespace LanleTroAPI.Exceptions
{
    /// <summary>
    /// An error caused by what the user did or gave, with a message meant for the user
    /// </summary>
    public class UserException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserException"/> class
        /// </summary>
        /// <param name="message">Message for the user</param>
        /// <param name="showMessage">Show the message to the user</param>
        /// <param name="isError">The message tells of an error (else a warning)</param>
        public UserException(string message, bool showMessage, bool isError)
            : base(message)
        {
            ShowMessage = showMessage;
            IsError = isError;
        }

        /// <summary>
        /// Show the message to the user
        /// </summary>
        public bool ShowMessage { get; }

        /// <summary>
        /// The message tells of an error (else a warning)
        /// </summary>
        public bool IsError { get; }
    }
}

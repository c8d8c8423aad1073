/*
 * Exception that carries an integer error code, a sender and a restart flag; its Message puts the
 * code in front of the base message text.
 */
using System;

namespace Valritix.Auto.Exceptions
{
    public class ActionException : Exception
    {
        public object Sender { get; set; }
        public bool CanBeRestart { get; set; }
        //this error information be added codeType in the front
        public int ErrorCode { get; set; }
        public ActionException(int code, string message)
            : base(message)
        {
            ErrorCode = code;
        }
        public ActionException(int code, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = code;
        }
        /// <summary>
        /// Example: code 12 with message "timeout" gives "12   timeout", with three spaces between
        /// the two parts.
        /// </summary>
        public override string Message { get => $"{ErrorCode}   {base.Message}"; }
    }
}

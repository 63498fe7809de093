/*
 * Exception carrying a message and an inner cause, plus a separately assigned Behavior string.
 */
using System;

namespace IxraNex.WebServer.Exceptions
{
    public class WebServerExceptionBase : Exception
    {
        public WebServerExceptionBase(string message, Exception innerException) : base(message, innerException)
        {

        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public string Behavior { get; set; }
    }
}

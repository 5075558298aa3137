/*
 * Builds one plain-text report for an exception by walking its InnerException chain from the
 * outside in, with a heading and message for each exception. A stack trace is added only when
 * detailed is true and that exception has one. The result ends with a line break.
 */
using System;
using System.Text;

namespace CoreComponents.Logging
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner exception, outermost first; with
        /// detailed, each one's stack trace too.
        /// </summary>
        public static string ExceptionDetails(this Exception ex, bool detailed = false)
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("General Error Description:");
            // A null ex throws NullReferenceException here, because an extension method can be
            // called on a null reference.
            msg.AppendLine(ex.Message);
            // An exception that was never thrown has a null StackTrace, so this check drops the
            // heading instead of printing an empty section.
            if (detailed && !string.IsNullOrWhiteSpace(ex.StackTrace))
            {
                msg.AppendLine("Stack Trace:");
                msg.AppendLine(ex.StackTrace);
            }

            Exception innerException = ex.InnerException;
            while (innerException != null)
            {
                // The blank line sets each inner exception's block apart from the text before it.
                msg.AppendLine();
                msg.AppendLine("Inner Exception");
                msg.AppendLine(innerException.Message);
                if (detailed && !string.IsNullOrWhiteSpace(innerException.StackTrace))
                {
                    msg.AppendLine("Stack Trace:");
                    msg.AppendLine(innerException.StackTrace);
                }

                innerException = innerException.InnerException;
            }

            return msg.ToString();
        }
    }
}

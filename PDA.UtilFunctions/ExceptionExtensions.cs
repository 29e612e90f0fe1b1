using System;
using System.Text;

namespace PDA.UtilFunctions
{
    /// <summary>
    /// Reports an exception together with the exceptions of its InnerException chain
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gives each exception of the chain with its type, message and stack trace
        /// </summary>
        public static string WalkExceptions(this Exception exception)
        {
            var text = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.GetType().FullName + ": " + current.Message);
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }

        /// <summary>
        /// Gives the messages of the chain, one a line
        /// </summary>
        public static string WalkExceptionMessages(this Exception exception)
        {
            var text = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.Message);
            }
            return text.ToString();
        }
    }
}

/*
 * Builds one text block from an exception chain: a header naming the current thread, then each
 * message from outermost to innermost.
 */
using System.Text;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class ExceptionExtension
    {
        #region Exceptions

        public static string AllMessages( this Exception ex )
        {
            StringBuilder output = new StringBuilder();
            string threadName = Thread.CurrentThread.Name;
            output.AppendLine( $"Thread \"{threadName}\" raised exception: " );
            string levels = "";
            while (ex != null)
            {
                output.AppendLine( levels + ex.Message );
                ex = ex.InnerException;
                // Each deeper level gets one more "  > " prefix, so outer "A" with inner "B"
                // prints "A" then "  > B".
                levels += "  > ";
            }
            return output.ToString();
        }

        #endregion
    }
}

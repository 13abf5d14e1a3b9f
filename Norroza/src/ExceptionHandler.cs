using System;
using System.Runtime.ExceptionServices;

namespace Norroza
{
    /// <summary>
    /// A static wrapper for exception handling.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Handles the exception as its category says: Absorb absorbs it, Log_Absorb logs it and
        /// absorbs it, Log_Rethrow logs it and throws it on with its stack trace.
        /// </summary>
        public static void HandleException(Exception ex, ExceptionCategory category)
        {
            if (category != ExceptionCategory.Absorb)
            {
                LoggingHandler.Log(ex.ToString(), EventSeverity.Error);
            }

            if (category == ExceptionCategory.Log_Rethrow)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }
    }

    /// <summary>
    /// The category in which the exception will be handled.
    /// </summary>
    public enum ExceptionCategory
    {
        /// <summary>
        /// The ExceptionCategory.Absorb category.
        /// </summary>
        Absorb = 0,
        /// <summary>
        /// The ExceptionCategory.Log_Rethrow category.
        /// </summary>
        Log_Rethrow = 1,
        /// <summary>
        /// The ExceptionCategory.Log_Absorb category.
        /// </summary>
        Log_Absorb = 2
    }
}

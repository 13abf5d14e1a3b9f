using System;
using System.Resources;

using Exception = System.Exception;

namespace Norroza
{
    /// <summary>
    /// A static wrapper for exception handling.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Currently does nothing for any category, so every exception passed here is absorbed
        /// whatever category is given.
        /// </summary>
        public static void HandleException(Exception ex, ExceptionCategory category)
        {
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

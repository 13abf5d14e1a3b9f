using System;
using System.IO;

namespace Norroza.IO
{
    /// <summary>
    /// Holds only static helpers, although the class is not declared static.
    /// </summary>
    public class PathExtensions
    {
        #region Public Static Methods

        /// <summary>
        /// Combines two path parts and prepares the first part for safety first, so you can call 
        /// CombineSafe (@"C:\Temp\", "MyFile") or CombineSafe (@"C:\Temp", "MyFile") and be safe.
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static string CombineSafe(string path1, string path2)
        {
            // A trailing separator is removed before combining, so both forms of the first part
            // give the same result.
            string mPath1 = PreparePath(path1);

            return Path.Combine(mPath1, path2);
        }

        /// <summary>
        /// Prepares a given path by trimming off the trailing slash if it exists.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string PreparePath(string path)
        {
            string mPath = path;

            // Both the primary and alternate separators are checked, so either slash style is
            // trimmed. A root such as @"C:\" or "/" keeps its separator, so it stays rooted.
            if ((mPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                mPath.EndsWith(Path.AltDirectorySeparatorChar.ToString())) &&
                mPath != Path.GetPathRoot(mPath))
            {
                // Only one trailing separator is removed: @"C:\Temp\\" becomes @"C:\Temp\". A null
                // path throws NullReferenceException and an empty path is returned unchanged.
                mPath = mPath.Substring(0, mPath.Length - 1);
            }

            return mPath;
        }
        #endregion
    }
}

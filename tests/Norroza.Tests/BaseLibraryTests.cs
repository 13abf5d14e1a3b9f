/*
 * Checks three library helpers: the trace output of logging and of each exception category, the
 * handling of trailing separators when joining paths, and how the licence check reports its
 * refusal.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Norroza.IO;
using Norroza.Licensing;
using Xunit;

namespace Norroza.Tests
{
    public class BaseLibraryTests
    {
        /// <summary>
        /// Captures what Trace writes while action runs by adding a listener over a StringWriter.
        /// The finally removes it even when action throws, so later tests do not write into this
        /// writer.
        /// </summary>
        private static string Traced(Action action)
        {
            StringWriter writer = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return writer.ToString();
        }

        [Fact]
        public void LogAndHandleExceptionFollowTheCategory()
        {
            // Log writes the severity, a colon, a space and the message, then exactly one newline.
            Assert.Equal("Warning: disk low" + Environment.NewLine, Traced(() => LoggingHandler.Log("disk low", EventSeverity.Warning)));

            InvalidOperationException ex = new InvalidOperationException("broken");
            // Absorb writes nothing, while Log_Absorb writes the exception's text prefixed with
            // "Error: ".
            Assert.Equal("", Traced(() => ExceptionHandler.HandleException(ex, ExceptionCategory.Absorb)));
            Assert.StartsWith("Error: System.InvalidOperationException: broken", Traced(() => ExceptionHandler.HandleException(ex, ExceptionCategory.Log_Absorb)));

            // Log_Rethrow both logs and throws, and Same checks that the very exception object
            // comes back, not only its type.
            string log = Traced(() => Assert.Same(ex, Assert.Throws<InvalidOperationException>(() => ExceptionHandler.HandleException(ex, ExceptionCategory.Log_Rethrow))));
            Assert.StartsWith("Error: System.InvalidOperationException: broken", log);
        }

        [Fact]
        public void PathExtensionsTrimOneTrailingSeparator()
        {
            // One trailing separator is trimmed before joining, so "/tmp/out/" and "/tmp/out" give
            // the same path; of two trailing slashes only one is dropped; a root of "/" alone
            // still joins to "/a.pdf".
            Assert.Equal(PathExtensions.CombineSafe("/tmp/out", "a.pdf"), PathExtensions.CombineSafe("/tmp/out/", "a.pdf"));
            Assert.Equal("/tmp/out/", PathExtensions.PreparePath("/tmp/out//"));
            Assert.Equal("/a.pdf", PathExtensions.CombineSafe("/", "a.pdf"));
        }

        [Fact]
        public void ValidateHandsTheRefusalToTheCallbackOrThrowsIt()
        {
            Exception refusal = null;
            // With a callback, the refusal is handed to it instead of being thrown; without one it
            // leaves Validate as a LicenseException.
            NorrozaLicenseManager.Validate(this, null, ex => refusal = ex, false);
            Assert.IsType<LicenseException>(refusal);

            Assert.Throws<LicenseException>(() => NorrozaLicenseManager.Validate(this));
        }
    }
}

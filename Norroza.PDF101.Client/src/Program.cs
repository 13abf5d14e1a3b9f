namespace Norroza.PDF101.Client {
    using System;
    using System.Windows.Forms;
    using Norroza.Capture;

    internal static class Program {
        /// <summary>
        /// The capture service starts the client with the path of the job's INI file.
        /// </summary>
        [STAThread]
        private static void Main(string[] args) {
            Application.Run(new MainWindow(new CaptureInfo(args[0])));
        }
    }
}

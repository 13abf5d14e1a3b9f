/*
 * Exercises the client window on jobs written to a per-test temporary folder. It covers the
 * licence refusal at construction, the proposed save path, the OK handler that moves the PDF and
 * stores the settings, and the refusal of a job with no PDF. The real constructor always fails its
 * licence check, so most tests build the window by reflection and call its private setup steps and
 * handlers directly. Saved settings are reached through the Default instance of the client's
 * Settings class.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Norroza.Capture;
using Norroza.PDF101.Client;
using Xunit;

namespace Norroza.Tests
{
    public class MainWindowTests
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// This field is static, so every test here uses the same settings object, and a value set
        /// in one test stays until another test overwrites it.
        /// </summary>
        private static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(MainWindow).Assembly
            .GetType("Norroza.PDF101.Client.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// Writes a job INI naming a PDF and a text capture, both present.
        /// </summary>
        private CaptureInfo Job(string documentName, bool withPdf = true)
        {
            // Every call overwrites the same three files in _folder, so a test holds only one job
            // at a time.
            string pdf = Path.Combine(_folder, "job.pdf"), txt = Path.Combine(_folder, "job.txt"), ini = Path.Combine(_folder, "job.ini");
            File.WriteAllText(pdf, "%PDF-1.4");
            File.WriteAllText(txt, "text");
            // When withPdf is false, the PDF section is left out, which gives a job with only a
            // text capture.
            File.WriteAllText(ini, "[Document]\nName=" + documentName + "\n" + (withPdf ? "[PDF]\nCount=1\nFile0=" + pdf + "\n" : "") + "[TXT]\nCount=1\nFile0=" + txt + "\n");
            return new CaptureInfo(ini);
        }

        private static object Call(MainWindow window, string method, params object[] args)
        {
            try
            {
                // Invokes a private instance method by name. A TargetInvocationException is
                // unwrapped so that Assert.Throws sees the method's own exception type.
                return typeof(MainWindow).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static T Control<T>(MainWindow window, string field)
        {
            return (T)typeof(MainWindow).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        }

        /// <summary>
        /// The licence check always refuses, so the window is built behind it: Form's own
        /// constructor, then the steps that MainWindow's constructor runs after ValidateLicensing.
        /// </summary>
        private static MainWindow OpenBehindLicenceCheck(CaptureInfo job)
        {
            // GetUninitializedObject allocates the window without running any constructor. The
            // Form base constructor is therefore run by hand on that object, and _captureInfo is
            // set before the steps that read it.
            MainWindow window = (MainWindow)FormatterServices.GetUninitializedObject(typeof(MainWindow));
            typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(window, null);
            typeof(MainWindow).GetField("_captureInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, job);
            Call(window, "InitializeComponent");
            // These steps run in the same order as in MainWindow's constructor: the captures are
            // checked before the form is filled.
            Call(window, "ValidateCaptures");
            Call(window, "LoadForm");
            return window;
        }

        [Fact]
        public void StartRefusesTheLicenceAndDeletesTheCaptures()
        {
            CaptureInfo job = Job("Report.doc");

            // The constructor throws on the licence, and both capture files are gone afterwards,
            // so the captures are deleted on that path before the exception leaves.
            Assert.Throws<LicenseException>(() => new MainWindow(job));

            Assert.False(File.Exists(job.Captures[CaptureType.PDF]));
            Assert.False(File.Exists(job.Captures[CaptureType.TXT]));
        }

        [Fact]
        public void ProposesAPdfNameInTheRememberedFolder()
        {
            Settings["LastDirectory"] = _folder;

            // The name is a URL, and only its last segment is kept, with the extension replaced:
            // ".../Q1 Report.doc" becomes "Q1 Report.pdf" in the remembered folder.
            using (MainWindow window = OpenBehindLicenceCheck(Job("https://intranet/docs/Q1 Report.doc")))
            {
                Assert.Equal(Path.Combine(_folder, "Q1 Report.pdf"), Control<TextBox>(window, "_textBoxSaveLocation").Text);
            }

            // An empty document name falls back to "Untitled.pdf".
            using (MainWindow window = OpenBehindLicenceCheck(Job("")))
            {
                Assert.Equal(Path.Combine(_folder, "Untitled.pdf"), Control<TextBox>(window, "_textBoxSaveLocation").Text);
            }
        }

        [Fact]
        public void OkMovesThePdfDeletesTheOtherCapturesAndSavesTheSettings()
        {
            // An empty LastDirectory makes the proposed path fall back to the Personal folder.
            Settings["LastDirectory"] = "";
            CaptureInfo job = Job("Report.doc");
            string target = Path.Combine(_folder, "chosen", "Saved.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            using (MainWindow window = OpenBehindLicenceCheck(job))
            {
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Report.pdf"), Control<TextBox>(window, "_textBoxSaveLocation").Text);
                // The checkbox value is what gets stored as OpenAfterSave. Unchecking it also
                // keeps the handler from opening the saved file.
                Control<CheckBox>(window, "_checkBoxOpenAfterSave").Checked = false;
                Control<TextBox>(window, "_textBoxSaveLocation").Text = target;

                // The handler is called directly, with the window as sender.
                Call(window, "_buttonOK_Click", window, EventArgs.Empty);
            }

            // The chosen file holds the PDF's content, and the text capture no longer exists.
            Assert.Equal("%PDF-1.4", File.ReadAllText(target));
            Assert.False(File.Exists(job.Captures[CaptureType.TXT]));
            // Reload rereads the stored settings, so the assertions below prove that the handler
            // saved the settings and did not only change them in memory.
            Settings.Reload();
            Assert.Equal(Path.GetDirectoryName(target), Settings["LastDirectory"]);
            Assert.Equal(false, Settings["OpenAfterSave"]);
        }

        [Fact]
        public void JobWithoutPdfIsRefused()
        {
            ApplicationException ex = Assert.Throws<ApplicationException>(() => OpenBehindLicenceCheck(Job("Report.doc", false)));

            Assert.Equal("Nothing sent to the PDF101 printer.", ex.Message);
        }
    }
}

/*
 * Shows a small dialog, kept above other windows, for saving a PDF that has already been written
 * to a temporary capture file. Construction checks the license, builds the controls, confirms that
 * the PDF capture exists (throwing if it does not) and proposes a save path from the document name
 * and the last folder used. A failed license check deletes the capture files. OK moves the capture
 * to the chosen path, can open it, deletes the remaining captures and stores the folder and
 * checkbox in user settings.
 */
namespace Norroza.PDF101.Client {
    using Norroza.Capture;
    using Norroza.Interop;
    using Norroza.Licensing;
    using Norroza.PDF101.Client.Properties;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class MainWindow : Form {
        private CaptureInfo _captureInfo;

        /// <summary>
        /// The order matters: the license is checked before any control exists, and LoadForm needs
        /// both the controls and a capture already confirmed by ValidateCaptures. If
        /// ValidateCaptures throws ApplicationException, the form is never constructed.
        /// </summary>
        public MainWindow(CaptureInfo captureInfo) {
            _captureInfo = captureInfo;
            ValidateLicensing();
            InitializeComponent();
            ValidateCaptures();
            LoadForm();
        }

        private void ValidateCaptures() {
            string pdfFilename = null;

            // Captures may be null or may lack a PDF entry. Either case leaves pdfFilename null
            // and triggers the exception below.
            if((_captureInfo.Captures != null) && _captureInfo.Captures.ContainsKey(CaptureType.PDF)) {
                pdfFilename = _captureInfo.Captures[CaptureType.PDF];
            }

            // If nothing is passed to us; exit stage left
            if(string.IsNullOrEmpty(pdfFilename) || !File.Exists(pdfFilename)) {
                throw new ApplicationException("Nothing sent to the PDF101 printer.");
            }
        }

        private void ValidateLicensing() {
            // HandleInvalidLicense is passed in as the failure callback, so an invalid license
            // removes the capture files.
            NorrozaLicenseManager.Validate(this, null, HandleInvalidLicense, false);
            NorrozaLicenseManager.ReValidate(this);
        }

        private void HandleInvalidLicense(Exception ex) {
            ClearTemporaryOutput();
        }

        private void ClearTemporaryOutput() {
            // remove any generated capture files that are still present
            if(_captureInfo.Captures != null) {
                // Deletes every capture file that still exists. After a successful OK the PDF has
                // already been moved away, so File.Exists skips it and only other capture types
                // are removed.
                foreach(CaptureType captureType in _captureInfo.Captures.Keys) {
                    string filename = _captureInfo.Captures[captureType];

                    if(!string.IsNullOrEmpty(filename) && File.Exists(filename)) {
                        File.Delete(filename);
                    }
                }
            }
        }

        private void LoadForm() {
            Localize();
            // The stored setting overrides the designer's checked default.
            _checkBoxOpenAfterSave.Checked = Settings.Default.OpenAfterSave;
            string filename = RationalizeLocation(_captureInfo.DocumentName, true);
            string folder = Settings.Default.LastDirectory;

            // On first run LastDirectory is still its empty default, so the user's Documents
            // folder is used and saved at once.
            if(string.IsNullOrEmpty(folder)) {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Settings.Default.LastDirectory = folder;
                Settings.Default.Save();
            }

            string path = Path.Combine(folder, filename);
            _textBoxSaveLocation.Text = path;
        }

        /// <summary>
        /// Builds a bare file name ending in .pdf. It strips a leading web or ftp scheme and can
        /// drop the current extension. It appends .pdf unless the name already ends in it (in any
        /// case), keeps only the last path segment, then cuts at the first invalid file-name
        /// character. For example, "Notes*v2.txt" becomes "Notes*v2", then "Notes*v2.pdf"; cutting
        /// at '*' (index 5) gives "Notes", and the result is "Notes.pdf".
        /// </summary>
        private string RationalizeLocation(string path, bool stripExtension) {
            string ret = Regex.Replace(path, @"(http|https|ftp|news)s?:\/+", string.Empty, RegexOptions.IgnoreCase);

            if(stripExtension) {
                ret = Path.ChangeExtension(ret, null);
            }

            if(!Path.HasExtension(ret) || !Path.GetExtension(ret).ToLower().Equals(".pdf")) {
                ret += ".pdf";
            }

            ret = Path.GetFileName(ret);

            int index = ret.IndexOfAny(Path.GetInvalidFileNameChars());

            // A value of -1 (no invalid character) leaves the name unchanged. A value of 0 means
            // the name starts with an invalid character, and the check below turns it into
            // Untitled.pdf.
            if(index > 0) {
                ret = ret.Substring(0, index);

                if(!Path.HasExtension(ret) || !Path.GetExtension(ret).ToLower().Equals(".pdf")) {
                    ret += ".pdf";
                }
            }

            // If filename is blank; stick it in as Untitled.pdf
            if(string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(ret)) || index == 0) {
                ret = "Untitled.pdf";
            }

            return ret;
        }

        private void Localize() {
        }

        /// <summary>
        /// Flips the enabled state instead of setting it, so each call must be paired with a later
        /// one. The properties button is never changed.
        /// </summary>
        private void ToggleComponentEnablement() {
            bool value = !_textBoxSaveLocation.Enabled;
            _textBoxSaveLocation.Enabled = value;
            _buttonCancel.Enabled = value;
            _buttonOK.Enabled = value;
            _buttonSaveAsLocation.Enabled = value;
            _checkBoxOpenAfterSave.Enabled = value;
        }

        private enum ResourceNames {
            Button_Cancel_Text,
            Button_OK_Text,
            Button_SaveAs_Text,
            CheckBox_OpenAfterSave_Text,
            Label_SaveAs_Text,
            Exception_FileDoesNotExist_Text,
        }

        #region "UI Event Handler Functions"

        /// <summary>
        /// Overwrite confirmation is left to the OK handler. The chosen name goes through
        /// RationalizeLocation so it ends in .pdf, then is joined back to the folder picked in the
        /// dialog.
        /// </summary>
        private void _buttonSaveAsLocation_Click(object sender, EventArgs e) {
            using(SaveFileDialog saveFLD = new SaveFileDialog()) {
                saveFLD.CheckPathExists = true;
                saveFLD.CreatePrompt = false;
                saveFLD.Filter = "PDF Files (*.pdf)|*.pdf";
                saveFLD.FileName = _textBoxSaveLocation.Text;
                saveFLD.OverwritePrompt = false;

                DialogResult result = saveFLD.ShowDialog(this);

                if(result.Equals(DialogResult.OK)) {
                    string filename = RationalizeLocation(saveFLD.FileName, true);
                    _textBoxSaveLocation.Text = Path.Combine(Path.GetDirectoryName(saveFLD.FileName), filename);
                }
            }
        }

        private void _buttonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void _buttonOK_Click(object sender, EventArgs e) {
            // Controls stay disabled while the save runs. Each early return toggles them back on;
            // the success path leaves them disabled because the form closes.
            ToggleComponentEnablement();

            try {
                // if file already exists; remove it
                if(File.Exists(_textBoxSaveLocation.Text)) {
                    DialogResult result = MessageBox.Show(this, "File already exists.  Do you want to replace the existing file?", "Overwrite File?", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                    if(result.Equals(DialogResult.Cancel)) {
                        ToggleComponentEnablement();
                        return;
                    } else {
                        // The existing file is deleted first because File.Move fails when the
                        // destination already exists.
                        File.Delete(_textBoxSaveLocation.Text);
                    }
                }

                File.Move(_captureInfo.Captures[CaptureType.PDF], _textBoxSaveLocation.Text);
            } catch(Exception ex) {
                // A failed delete or move (locked file, missing folder) leaves the capture in place,
                // so the user may pick another location.
                MessageBox.Show(this, ex.Message, "Save Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ToggleComponentEnablement();
                return;
            }

            ClearTemporaryOutput();

            Settings.Default.OpenAfterSave = _checkBoxOpenAfterSave.Checked;
            // The folder of the saved file becomes the starting folder for the next capture.
            Settings.Default.LastDirectory = Path.GetDirectoryName(_textBoxSaveLocation.Text);

            if(_checkBoxOpenAfterSave.Checked) {
                if(!File.Exists(_textBoxSaveLocation.Text)) {
                    throw new FileNotFoundException("Could not locate file " + _textBoxSaveLocation.Text);
                }

                Process.Start(_textBoxSaveLocation.Text);
            }

            try {
                // A failure to save settings does not stop the dialog from closing.
                Settings.Default.Save();
            } catch(Exception) { }

            Close();
        }

        private void _buttonProperties_Click(object sender, EventArgs e) {
            PrinterSettings ps = new PrinterSettings();
            ps.PrinterName = "Norroza Capture";

            IntPtr hDevMode = ps.GetHdevmode(ps.DefaultPageSettings);
            IntPtr pDevMode = Win32Common.GlobalLock(hDevMode);

            // Mode 0 asks DocumentProperties only for the size in bytes of the printer's full
            // DEVMODE, which sets the size of the buffer allocated next.
            int nBytes = Win32Common.DocumentProperties(this.Handle, IntPtr.Zero, ps.PrinterName, pDevMode, ref pDevMode, 0);

            IntPtr prtHgDevMode = Marshal.AllocHGlobal(nBytes);

            // Mode 14 combines DM_OUT_BUFFER (2), DM_PROMPT (4) and DM_IN_BUFFER (8). The
            // printer's properties dialog starts from the locked current DEVMODE and writes the
            // user's result into the new buffer.
            Win32Common.DocumentProperties(this.Handle, IntPtr.Zero, ps.PrinterName, prtHgDevMode, ref pDevMode, 14);

            Win32Common.GlobalUnlock(hDevMode);
            ps.SetHdevmode(prtHgDevMode);
            ps.DefaultPageSettings.SetHdevmode(prtHgDevMode);

            // The handle from GetHdevmode and the newly allocated buffer are both released after
            // the result has been applied.
            Win32Common.GlobalFree(hDevMode);
            Marshal.FreeHGlobal(prtHgDevMode);
        }
        #endregion

        #region "Component Layout"
        private TextBox _textBoxSaveLocation;
        private Button _buttonSaveAsLocation;
        private Label _labelSaveLocation;
        private Button _buttonCancel;
        private Button _buttonOK;
        private CheckBox _checkBoxOpenAfterSave;
        private Button _buttonProperties;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this._textBoxSaveLocation = new TextBox();
            this._buttonSaveAsLocation = new Button();
            this._labelSaveLocation = new Label();
            this._buttonCancel = new Button();
            this._buttonOK = new Button();
            this._checkBoxOpenAfterSave = new CheckBox();
            this._buttonProperties = new Button();
            this.SuspendLayout();
            // 
            // _textBoxSaveLocation
            // 
            resources.ApplyResources(this._textBoxSaveLocation, "_textBoxSaveLocation");
            this._textBoxSaveLocation.Name = "_textBoxSaveLocation";
            this._textBoxSaveLocation.ReadOnly = true;
            // 
            // _buttonSaveAsLocation
            // 
            resources.ApplyResources(this._buttonSaveAsLocation, "_buttonSaveAsLocation");
            this._buttonSaveAsLocation.Name = "_buttonSaveAsLocation";
            this._buttonSaveAsLocation.UseVisualStyleBackColor = true;
            this._buttonSaveAsLocation.Click += new EventHandler(this._buttonSaveAsLocation_Click);
            // 
            // _labelSaveLocation
            // 
            resources.ApplyResources(this._labelSaveLocation, "_labelSaveLocation");
            this._labelSaveLocation.Name = "_labelSaveLocation";
            // 
            // _buttonCancel
            // 
            resources.ApplyResources(this._buttonCancel, "_buttonCancel");
            this._buttonCancel.DialogResult = DialogResult.Cancel;
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.UseVisualStyleBackColor = true;
            this._buttonCancel.Click += new EventHandler(this._buttonCancel_Click);
            // 
            // _buttonOK
            // 
            resources.ApplyResources(this._buttonOK, "_buttonOK");
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.UseVisualStyleBackColor = true;
            this._buttonOK.Click += new EventHandler(this._buttonOK_Click);
            // 
            // _checkBoxOpenAfterSave
            // 
            resources.ApplyResources(this._checkBoxOpenAfterSave, "_checkBoxOpenAfterSave");
            this._checkBoxOpenAfterSave.Checked = true;
            this._checkBoxOpenAfterSave.CheckState = CheckState.Checked;
            this._checkBoxOpenAfterSave.Name = "_checkBoxOpenAfterSave";
            this._checkBoxOpenAfterSave.UseVisualStyleBackColor = true;
            // 
            // _buttonProperties
            // 
            resources.ApplyResources(this._buttonProperties, "_buttonProperties");
            this._buttonProperties.Name = "_buttonProperties";
            this._buttonProperties.UseVisualStyleBackColor = true;
            this._buttonProperties.Click += new EventHandler(this._buttonProperties_Click);
            // 
            // MainWindow
            // 
            this.AcceptButton = this._buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._buttonCancel;
            this.Controls.Add(this._buttonProperties);
            this.Controls.Add(this._checkBoxOpenAfterSave);
            this.Controls.Add(this._buttonOK);
            this.Controls.Add(this._buttonCancel);
            this.Controls.Add(this._labelSaveLocation);
            this.Controls.Add(this._buttonSaveAsLocation);
            this.Controls.Add(this._textBoxSaveLocation);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "MainWindow";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        #endregion
    }
}

/*
 * A Windows Forms dialog that writes new firmware to the connected camera, either from one
 * firmware file or from a V2 package that holds several variants. Browsing checks whether the
 * chosen file is a package and opens it, and the program button then either writes the single file
 * or tries each compatible variant in turn. For each variant it reconnects the camera, measures
 * bias-frame noise through ExposureCheck, and leaves the quietest variant installed. ExposureCheck
 * listens to the engine's exposure and shutter events and exposes a flag and the latest file,
 * which GetCameraNoise clears and then polls. CloseForm detaches those handlers, and Dispose
 * removes the form from FormsCollection, which the constructor added it to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CSEngine;
using static CSEngine.Definitions;
using System.IO;

namespace CameraStudio
{
    public class FormUpgradeFirmware : Form
    {
        /// <summary>
        /// The engine shared with ExposureCheck. Camera queries, captures and the file manager are
        /// all reached through it.
        /// </summary>
        public Engine EG;
        /// <summary>
        /// Set by ProgramFirmware before each write, and read by the close button to decide whether
        /// to ask for confirmation.
        /// </summary>
        public bool EnteredProgramming;
        /// <summary>
        /// Starts false in the constructor and is read only by the close button, together with
        /// EnteredProgramming.
        /// </summary>
        public bool EnteredProgrammingMode;
        /// <summary>
        /// Read in Load to skip the firmware query and show the leave-mode button. The constructor
        /// resets it to false, so a caller must set it after construction and before the form
        /// loads.
        /// </summary>
        public bool AlreadyInProgrammingMode;

        /// <summary>
        /// Chooses the multi-variant path in bt_program_Click. It is true only after browse has
        /// opened a V2 package.
        /// </summary>
        bool UsingSpecialFirmwareFile = false;
        DateTime EnterStart;
        /// <summary>
        /// Created in the constructor and attached to engine events at once. GetCameraNoise reads
        /// its flag and file, and CloseForm detaches it.
        /// </summary>
        ExposureCheck EC;
        /// <summary>
        /// May be null. The advanced button handler skips the null check because Load only makes
        /// that button visible when the plugin exists.
        /// </summary>
        PluginLoader PL;

        private System.ComponentModel.IContainer components = null;
        private NVButton bt_browse;
        private NVTextBox textBoxPath;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private NVTextBox textBoxFirmVer;
        private NVButton bt_program;
        private NVButton bt_close;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button bt_leave_prg_mode;
        private System.Windows.Forms.Button bt_advanced;

        /// <summary>
        /// The exposure handlers are live from here on, so they track captures for as long as the
        /// form is open.
        /// </summary>
        public FormUpgradeFirmware(Engine eg,PluginLoader p)
        {
            InitializeComponent();
            EG = eg;
            EnteredProgramming = false;
            EnteredProgrammingMode = false;
            AlreadyInProgrammingMode = false;
            EC = new ExposureCheck(EG);
            PL = p;
            FormsCollection.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Pairs with the Add in the constructor, so the shared collection drops this form once
            // it is disposed.
            FormsCollection.Remove(this);
        }

        /// <summary>
        /// Closes the advanced plugin and detaches the exposure handlers before the form goes.
        /// </summary>
        void CloseForm()
        {
            // The tester plugin is closed together with this form, so it does not stay open after
            // the dialog is gone.
            if (PL != null && PL.GetPlugin(Plugins.PluginType.CameraTester) != null)
                PL.GetPlugin(Plugins.PluginType.CameraTester).Close();
            // Detaching here stops finished exposures from updating an ExposureCheck that belongs
            // to a closed form.
            EC.Close();
            Close();
        }

        private void bt_close_Click(object sender, EventArgs e)
        {
            // Confirmation is asked only when programming mode was entered but no firmware has
            // been written yet.
            if (EnteredProgrammingMode && !EnteredProgramming)
            {
                // Answering No returns and leaves the dialog open. The Button2 default makes No
                // the answer when Enter is pressed.
                if (MessageBox.Show(Translations.Get("T_0223"),
                    Translations.Get("T_0219"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) == DialogResult.No)
                    return;
            }

            CloseForm();
        }

        private void bt_browse_Click(object sender, EventArgs e)
        {
            // Cleared on every browse; it is set again only after a V2 package opens successfully.
            UsingSpecialFirmwareFile = false;

            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string path = openFileDialog1.FileName;
                FirmwareFiles f = new FirmwareFiles(path);
                // A file that is not a V2 package is not opened here. Its path is simply kept and
                // later written as a single firmware image.
                if(f.IsFirmwareFileV2())
                {
                    try
                    {
                        // Setting Open to true opens the package. It can throw, or it can fail
                        // quietly and leave Open false, and the next checks handle those two cases
                        // separately.
                        f.Open = true;
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show(Translations.Get("T_0224") + ": " + Translations.GetFromEnglish(x.Message));
                        return;
                    }

                    if(!f.Open)
                    {
                        MessageBox.Show(Translations.Get("T_0225"),Translations.Get("T_0206"),MessageBoxButtons.OK,MessageBoxIcon.Error);
                        textBoxPath.Text = "";
                        return;
                    }

                    UsingSpecialFirmwareFile = true;
                }

                // The program button starts disabled in InitializeComponent, and only a successful
                // browse enables it.
                textBoxPath.Text = path;
                if (textBoxPath.Text != string.Empty)
                    bt_program.Enabled = true;
            }
        }

        private void FormUpgradeFirmware_Load(object sender, EventArgs e)
        {
            if (PL != null && PL.GetPlugin(Plugins.PluginType.CameraTester) != null)
            {
                bt_advanced.Visible = true;
            }

            // The firmware version is read only outside programming mode. The leave-mode button
            // appears only inside it.
            if (!AlreadyInProgrammingMode)
                textBoxFirmVer.Text = EG.Camera.GetFirmware();

            bt_leave_prg_mode.Visible = AlreadyInProgrammingMode;
        }

        private void bt_program_Click(object sender, EventArgs e)
        {
            // These defaults apply when the camera is not connected or the queries fail.
            int hardVer = 0;
            bool isColor = true;

            // When the camera is not connected, the queries are skipped. This is the case while it
            // is in programming mode.
            if (EG.Camera.IsConnected())
            {
                try
                {
                    hardVer = EG.Camera.GetHardwareVersion();
                    isColor = EG.Camera.IsColor();
                }
                catch (Exception)
                {
                    // Whichever query throws, isColor is still true here because it is assigned
                    // last.
                    hardVer = 0;
                }
            }

            List<FirmwareFile> compatibleFirmwares = null;
            FirmwareFiles ff = null;

            if (UsingSpecialFirmwareFile)
            {
                try
                {
                    // The package is opened again from the stored path, because the FirmwareFiles
                    // opened during browse was local to that handler.
                    ff = new FirmwareFiles(textBoxPath.Text);
                    ff.Open = true;
                    // An empty list means no variant in the package matches this camera's colour
                    // type and hardware version, or the defaults above in programming mode.
                    compatibleFirmwares = ff.GetCompatibleFirmwares(isColor, hardVer);

                    if (compatibleFirmwares.Count == 0)
                    {
                        MessageBox.Show(Translations.Get("T_0226"));
                        return;
                    }
                }
                catch (Exception x)
                {
                    MessageBox.Show(Translations.Get("T_0227") + ": " + Translations.GetFromEnglish(x.Message));
                    return;
                }
            }
            else
            {
                // A single firmware file is refused for hardware version 42 or above. Only a
                // package is accepted there.
                if (hardVer >= 42)
                {
                    MessageBox.Show(Translations.Get("T_0226"));
                    return;
                }
            }

            // Answering No here returns before anything has been written to the camera.
            if (MessageBox.Show(Translations.Get("T_0228"),
                Translations.Get("T_0229"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            MessageBox.Show(Translations.Get("T_0230"),
                Translations.Get("T_0231"), MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The wait cursor is reset on both the success path and the failure path below.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!UsingSpecialFirmwareFile)
                {
                    ProgramFirmware(textBoxPath.Text);
                }
                else
                {
                    // Tracks which variant is on the camera right now, so the final rewrite can be
                    // skipped.
                    FirmwareFile lastFirmware = null;
                    FirmwareFile bestFirmware = null;
                    // Any variant whose average is below this starting value replaces the running
                    // best.
                    float bestNoise = 1000f;

                    foreach(FirmwareFile f in compatibleFirmwares)
                    {
                        // Each variant is written to the camera before it is measured. A later
                        // throw leaves whichever variant was written last installed.
                        ProgramFirmware(ff.ExtractFile(f.FileName));

                        lastFirmware = f;

                        float noise = 0;

                        // Half-second pauses on either side of Connect give the camera time after
                        // the write.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                        EG.Camera.Connect();
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));

                        // The camera must come back after each install. If it does not, the whole
                        // search stops with an error.
                        if(!EG.Camera.IsConnected())
                        {
                            throw new Exception(Translations.Get("T_0912"));
                        }

                        // This first dark frame only has to succeed. Its value is dropped and the
                        // four readings after it are averaged.
                        if(GetCameraNoise() == -1)
                        {
                            throw new Exception(Translations.Get("T_0913"));
                        }

                        for(int x = 0 ; x < 4 ; x++)
                        {
                            float n = GetCameraNoise();

                            if(n == -1)
                                throw new Exception(Translations.Get("T_0913"));

                            noise += n;
                        }

                        // This is the mean of the four readings, e.g. (2.0 + 2.2 + 1.8 + 2.0) / 4
                        // = 2.0.
                        noise /= 4;

                        // A strict comparison keeps the earlier of two equal variants. With
                        // readings of 1.7 and 1.7, the first is kept.
                        if(noise < bestNoise)
                        {
                            bestNoise = noise;
                            bestFirmware = f;
                        }
                    }

                    // The camera still holds the last variant tried, so it is reprogrammed only
                    // when an earlier variant measured quieter. With noises 2.1, 1.7 and 1.9, the
                    // second is installed again.
                    if(lastFirmware != bestFirmware)
                    {
                        // The package entry is extracted again by file name and written a second
                        // time.
                        ProgramFirmware(ff.ExtractFile(bestFirmware.FileName));
                    }
                }

                Cursor.Current = Cursors.Default;

                MessageBox.Show(Translations.Get("T_0232"));
                // The form closes after success and also after any failure below, whether or not a
                // variant was already written.
                CloseForm();
            }
            catch (Exception x)
            {
                Cursor.Current = Cursors.Default;
                // The message is passed through GetFromEnglish, which suits the translated texts
                // thrown in the loop above.
                MessageBox.Show(Translations.Get("T_0233") + ": " + Translations.GetFromEnglish(x.Message));
                CloseForm();
            }
        }

        /// <summary>
        /// Starts a bias capture and polls once a second. The loop ends after six one-second
        /// sleeps, so a frame arriving later is missed. Returns -1 when no frame arrives in time or
        /// when the exposure reported failure.
        /// </summary>
        float GetCameraNoise()
        {
            // Cleared so a frame left over from an earlier call is not taken as this one.
            EC.LatestFile = null;
            EC.HasnewFile = false;
            int timeout = 5;
            int time = 0;
            int sleeptime = 1;

            // Asks the engine for one bias frame. The result arrives only through ExposureCheck's
            // ExposureFinished handler, which sets the flag polled below.
            EG.StartCapture(FrameType.Bias,
                            ExposureSequenceType.Single,
                            0, 1, 1, false, null, false, 0, false);
            
            float last = -1;

            while (time <= timeout)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(sleeptime));
                time += sleeptime;

                // The flag is also raised for a failed exposure, so a null file here means the
                // capture failed, not that it is still pending.
                if (EC.HasnewFile)
                {
                    if (EC.LatestFile == null)
                        return -1;

                    // The noise figure comes from the captured frame's own TestBiasNoise.
                    last = EC.LatestFile.TestBiasNoise();
                    // Each test frame is deleted once measured, so repeated measurements do not
                    // pile up in the file manager.
                    EG.FileMan.DeleteFile(EC.LatestFile.ID);
                    break;
                }
            }

            // This is still -1 if the flag never rose within the polling window.
            return last;
        }

        void ProgramFirmware(string firmwareFile)
        {
            try
            {
                // Set before the call, so even a failed attempt counts as started and the close
                // button no longer asks for confirmation.
                EnteredProgramming = true;
                // Any failure here is rethrown with its message only, and callers show that
                // message in their error boxes.
                CameraAccessUtils.ProgramFirmware(firmwareFile, EG);
            }
            catch (Exception e)
            {
                // Only the message is passed on, because callers show just that text.
                throw new Exception(e.Message);
            }
        }

        private void bt_leave_prg_mode_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // On success the form closes. On failure it stays open with the leave-mode button
                // still available, so the user can try again.
                CameraAccessUtils.LeaveFirmwareProgramming();
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Translations.Get("T_0234"));
                CloseForm();
            }
            catch (Exception x)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Translations.Get("T_0235") + ": " + x.Message);
            }
        }

        private void bt_advanced_Click(object sender, EventArgs e)
        {
            // Only reachable once Load has made the button visible, which happens only when the
            // plugin is present.
            PL.GetPlugin(Plugins.PluginType.CameraTester).Show();
        }

        /// <summary>
        /// Lays out the dialog. The program button starts disabled, the advanced button starts
        /// hidden, and the file dialog lists only .elf and .g3f files.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.bt_leave_prg_mode = new System.Windows.Forms.Button();
            this.bt_close = new NVButton();
            this.bt_program = new NVButton();
            this.textBoxFirmVer = new NVTextBox();
            this.textBoxPath = new NVTextBox();
            this.bt_browse = new NVButton();
            this.bt_advanced = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(42, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 2;
            this.label1.Tag = "T_0501";
            this.label1.Text = "Firmware path";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 4;
            this.label2.Tag = "T_0502";
            this.label2.Text = "Current Firmware";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "Firmware files|*.elf;*.g3f";
            // 
            // bt_leave_prg_mode
            // 
            this.bt_leave_prg_mode.Location = new System.Drawing.Point(147, 152);
            this.bt_leave_prg_mode.Name = "bt_leave_prg_mode";
            this.bt_leave_prg_mode.Size = new System.Drawing.Size(151, 48);
            this.bt_leave_prg_mode.TabIndex = 8;
            this.bt_leave_prg_mode.Tag = "T_0500";
            this.bt_leave_prg_mode.Text = "Leave programming mode";
            this.bt_leave_prg_mode.UseVisualStyleBackColor = true;
            this.bt_leave_prg_mode.Click += new System.EventHandler(this.bt_leave_prg_mode_Click);
            // 
            // bt_close
            // 
            this.bt_close.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_close.Location = new System.Drawing.Point(354, 181);
            this.bt_close.Name = "bt_close";
            this.bt_close.Size = new System.Drawing.Size(98, 23);
            this.bt_close.TabIndex = 7;
            this.bt_close.Tag = "T_0283";
            this.bt_close.Text = "Close";
            this.bt_close.UseVisualStyleBackColor = true;
            this.bt_close.Click += new System.EventHandler(this.bt_close_Click);
            // 
            // bt_program
            // 
            this.bt_program.Enabled = false;
            this.bt_program.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_program.Location = new System.Drawing.Point(145, 98);
            this.bt_program.Name = "bt_program";
            this.bt_program.Size = new System.Drawing.Size(153, 48);
            this.bt_program.TabIndex = 6;
            this.bt_program.Tag = "T_0231";
            this.bt_program.Text = "Program";
            this.bt_program.UseVisualStyleBackColor = true;
            this.bt_program.Click += new System.EventHandler(this.bt_program_Click);
            // 
            // textBoxFirmVer
            // 
            this.textBoxFirmVer.Location = new System.Drawing.Point(121, 52);
            this.textBoxFirmVer.Name = "textBoxFirmVer";
            this.textBoxFirmVer.ReadOnly = true;
            this.textBoxFirmVer.Size = new System.Drawing.Size(80, 20);
            this.textBoxFirmVer.TabIndex = 3;
            // 
            // textBoxPath
            // 
            this.textBoxPath.Location = new System.Drawing.Point(121, 26);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new System.Drawing.Size(227, 20);
            this.textBoxPath.TabIndex = 1;
            // 
            // bt_browse
            // 
            this.bt_browse.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_browse.Location = new System.Drawing.Point(354, 24);
            this.bt_browse.Name = "bt_browse";
            this.bt_browse.Size = new System.Drawing.Size(98, 23);
            this.bt_browse.TabIndex = 0;
            this.bt_browse.Tag = "T_0051";
            this.bt_browse.Text = "Browse";
            this.bt_browse.UseVisualStyleBackColor = true;
            this.bt_browse.Click += new System.EventHandler(this.bt_browse_Click);
            // 
            // bt_advanced
            // 
            this.bt_advanced.Location = new System.Drawing.Point(12, 177);
            this.bt_advanced.Name = "bt_advanced";
            this.bt_advanced.Size = new System.Drawing.Size(86, 23);
            this.bt_advanced.TabIndex = 9;
            this.bt_advanced.Text = "Advanced";
            this.bt_advanced.UseVisualStyleBackColor = true;
            this.bt_advanced.Visible = false;
            this.bt_advanced.Click += new System.EventHandler(this.bt_advanced_Click);
            // 
            // FormUpgradeFirmware
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 216);
            this.Controls.Add(this.bt_advanced);
            this.Controls.Add(this.bt_leave_prg_mode);
            this.Controls.Add(this.bt_close);
            this.Controls.Add(this.bt_program);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxFirmVer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.bt_browse);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpgradeFirmware";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Tag = "T_0140";
            this.Text = "Upgrade Firmware";
            this.Load += new System.EventHandler(this.FormUpgradeFirmware_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Connects engine events to the firmware form. It records the file of the most recent finished
    /// exposure and sets a flag that a poller clears before each capture and then checks.
    /// </summary>
    public class ExposureCheck
    {
        Engine EG;
        public CSEngine.File LatestFile;
        public bool HasnewFile;

        public ExposureCheck(Engine eg)
        {
            EG = eg;
            // Each subscription is removed before it is added. The delegates compare equal by
            // target and method, so the handler is attached only once.
            EG.ExposureFinished -= new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
            EG.ExposureFinished += new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
            EG.RequestCameraShutter -= new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
            EG.RequestCameraShutter += new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
        }

        /// <summary>
        /// MessageBox.Show is modal, so the event handler blocks until the prompt about covering
        /// the camera is dismissed.
        /// </summary>
        void eg_RequestCameraShutter(bool requiresCover)
        {
            if(requiresCover)
                MessageBox.Show(Translations.Get("T_0236"));
        }

        /// <summary>
        /// A negative document ID or a bad result is treated as a failed exposure.
        /// </summary>
        void EG_ExposureFinished(bool isGood, int docID, bool isNewDoc)
        {
            // A failed exposure still raises the flag but leaves LatestFile null, which the noise
            // reader treats as -1.
            if (docID < 0 || !isGood)
            {
                HasnewFile = true;
                return;
            }

            // The file is looked up by document ID and set before the flag, so a poller that sees
            // the flag also finds the file.
            LatestFile = EG.FileMan.GetFile(docID);
            HasnewFile = true;
        }

        /// <summary>
        /// Detaches from the engine so finished exposures no longer update this object.
        /// </summary>
        public void Close()
        {
            // New delegates built with the same target and method compare equal to the ones added
            // in the constructor, so these removals detach them.
            EG.ExposureFinished -= new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
            EG.RequestCameraShutter -= new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
        }
    }
}

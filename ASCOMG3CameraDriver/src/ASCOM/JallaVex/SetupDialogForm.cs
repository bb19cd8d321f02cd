/*
 * Lets a user edit camera settings through public fields. The caller may set FastReadout,
 * OverScanCorrection, Gain and Offset before showing the form. Load copies them into the controls
 * and registers the form with FormsCollection, which applies the current language. OK writes the
 * control values back and disposes the form; Cancel only disposes it. Dispose unregisters the form
 * from FormsCollection and from the static Translations event. No control shows Power.
 */
using System;
using System.Windows.Forms;
using ASCOM.Utilities;
using LLDrv;

namespace ASCOM.JallaVex
{
    [System.Runtime.InteropServices.ComVisible(false)]					// Form not registered for COM!
    public class SetupDialogForm : Form
    {
        /// <summary>
        /// The dialog holds the low-level driver it was created with; none of the code here calls
        /// it.
        /// </summary>
        LowLevelDriver Drv;
        /// <summary>
        /// These fields carry the settings in and out of the dialog; callers read them after the
        /// form closes, since plain fields stay readable on a disposed form.
        /// </summary>
        public bool FastReadout;
        public bool OverScanCorrection;
        public int Gain;
        public int Offset;
        public int Power;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownGain;
        private System.Windows.Forms.NumericUpDown numericUpDownOffset;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxFastReadout;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label labelVersion;

        public SetupDialogForm(LowLevelDriver drv)
        {
            InitializeComponent();

            Drv = drv;
            FastReadout = false;
            OverScanCorrection = false;

            // These start values overwrite the designer's Gain of 185 before Load copies them into
            // the controls, so a caller that sets the fields after construction and before showing
            // the form decides what is shown.
            Gain = 220;
            Offset = 127;

            Power = 90;  // Fixed as not used.

            // Translations holds this handler in a static event; Dispose removes it.
            Translations.FormTranslated += Translations_FormTranslated;

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Removed after the base dispose so a closed dialog is not translated again by
            // FormsCollection.TranslateAll.
            FormsCollection.Remove(this);
            Translations.FormTranslated -= Translations_FormTranslated;
        }
        private void cmdOK_Click(object sender, EventArgs e) // OK button event handler
        {
            // The public fields take the control values only on OK; Cancel leaves them as they
            // were before the dialog opened.
            FastReadout = checkBoxFastReadout.Checked;
            OverScanCorrection = checkBox1.Checked;

            // The up-down controls use the default of zero decimal places, so the decimal-to-int
            // cast keeps a whole value between 0 and 255.
            Gain = (int)numericUpDownGain.Value;
            Offset = (int)numericUpDownOffset.Value;

            // The fields are written before Dispose, so they already hold the new values when the
            // dialog goes away.
            this.Dispose();
        }

        private void cmdCancel_Click(object sender, EventArgs e) // Cancel button event handler
        {
            Dispose();
        }

        private void BrowseToAscom(object sender, EventArgs e) // Click on ASCOM logo event handler
        {
            try
            {
                // Starting a URL relies on the shell to open the default browser. If none can be
                // started, a Win32Exception is raised and handled below.
                System.Diagnostics.Process.Start("http://ascom-standards.org/");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // -2147467259 is 0x80004005 (E_FAIL), the code this handler checks for before
                // showing the message.
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (System.Exception other)
            {
                // Any other failure, such as a missing shell association, is reported with its own
                // message.
                MessageBox.Show(other.Message);
            }
        }

        private void SetupDialogForm_Load(object sender, EventArgs e)
        {
            // Registering here translates every tagged control, so it has to run before the
            // version label is built, which needs the current language.
            FormsCollection.Add(this);
            checkBoxFastReadout.Checked = FastReadout;
            checkBox1.Checked = OverScanCorrection;
            // NumericUpDown throws if Gain or Offset lies outside 0 to 255, its Minimum and
            // Maximum.
            numericUpDownGain.Value = Gain;
            numericUpDownOffset.Value = Offset;

            // add driver version info

            var version = System.Reflection.Assembly.GetExecutingAssembly();
            // With no language loaded, Get returns an empty string and the label begins with a
            // single space.
            labelVersion.Text = Translations.Get("T_0016") + " " + version.GetName().Version.ToString();

        }
        private void Translations_FormTranslated(Form f)
        {
            
        }

        /// <summary>
        /// Tag values such as T_0017 are the keys that Translations looks up when Load registers
        /// the form. labelVersion has no tag, so only Load sets its text. The up-down controls keep
        /// the default Minimum of 0, which together with Maximum 255 sets the range Load must
        /// respect.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownGain = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownOffset = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxFastReadout = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.labelVersion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Location = new System.Drawing.Point(175, 133);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(93, 24);
            this.cmdOK.TabIndex = 0;
            this.cmdOK.Tag = "T_0017";
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(175, 163);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(93, 25);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Tag = "T_0018";
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 4;
            this.label1.Tag = "T_0011";
            this.label1.Text = "Gain";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownGain
            // 
            this.numericUpDownGain.Location = new System.Drawing.Point(108, 23);
            this.numericUpDownGain.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numericUpDownGain.Name = "numericUpDownGain";
            this.numericUpDownGain.Size = new System.Drawing.Size(63, 20);
            this.numericUpDownGain.TabIndex = 5;
            this.numericUpDownGain.Value = new decimal(new int[] { 185, 0, 0, 0 });
            // 
            // numericUpDownOffset
            // 
            this.numericUpDownOffset.Location = new System.Drawing.Point(108, 49);
            this.numericUpDownOffset.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numericUpDownOffset.Name = "numericUpDownOffset";
            this.numericUpDownOffset.Size = new System.Drawing.Size(63, 20);
            this.numericUpDownOffset.TabIndex = 6;
            this.numericUpDownOffset.Value = new decimal(new int[] { 127, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(15, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 7;
            this.label2.Tag = "T_0012";
            this.label2.Text = "Offset";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // checkBoxFastReadout
            // 
            this.checkBoxFastReadout.AutoSize = true;
            this.checkBoxFastReadout.Location = new System.Drawing.Point(28, 81);
            this.checkBoxFastReadout.Name = "checkBoxFastReadout";
            this.checkBoxFastReadout.Size = new System.Drawing.Size(85, 17);
            this.checkBoxFastReadout.TabIndex = 9;
            this.checkBoxFastReadout.Tag = "T_0014";
            this.checkBoxFastReadout.Text = "Fast readout";
            this.checkBoxFastReadout.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(28, 104);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(122, 17);
            this.checkBox1.TabIndex = 10;
            this.checkBox1.Tag = "T_0015";
            this.checkBox1.Text = "Overscan correction";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox2.Image = ASCOMG3CameraDriver.Resources.ASCOM;
            this.pictureBox2.Location = new System.Drawing.Point(218, 12);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(50, 60);
            this.pictureBox2.TabIndex = 11;
            this.pictureBox2.TabStop = false;
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(12, 191);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(78, 13);
            this.labelVersion.TabIndex = 12;
            this.labelVersion.Text = "Driver version: ";
            // 
            // SetupDialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(280, 213);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBoxFastReadout);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownOffset);
            this.Controls.Add(this.numericUpDownGain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "T_0019";
            this.Text = "Dravonix G3 Camera Setup";
            this.Load += new System.EventHandler(this.SetupDialogForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

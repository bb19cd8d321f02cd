/*
 * Dockable camera control panel: user actions on its buttons and check boxes become events the
 * host handles (connect, ADC settings, cooling, duty cycle, overscan, fast readout), while the
 * target temperature and readout-pin direction go straight to the engine's camera. The constructor
 * subscribes to the engine's temperature event and Dispose detaches it; readings arriving on
 * another thread are marshalled to the UI thread. UpdateStatus enables or disables the control
 * groups from the connection state and re-reads the cooler state. Closing the window only hides
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CSEngine;
using WeifenLuo.WinFormsUI.Docking;


namespace CameraStudio
{
    public partial class FormCameraControl : DockContent
    {
        /// <summary>
        /// Raised in place of a real close, so the host can treat the panel as hidden while the
        /// instance stays alive.
        /// </summary>
        public delegate void FormHiddenDelegate();
        public event FormHiddenDelegate FormHidden;

        /// <summary>
        /// UpdateStatus compares the camera's model byte against these values; only 3 and 4 turn on
        /// reversed readout pins.
        /// </summary>
        public enum CameraModel
        {
            // Mono Series
            ModelOrionMono = 1,
            // Color Series
            ModelOrionColor = 2,
            // G4 Mono Series
            ModelG4Mono = 3,
            // G4 Color Series
            ModelG4Color = 4,

            // MONOCHROME MODELS
            ModelLyubaMono = 101,

            // COLOR MODELS
            ModelLyubaColor = 102,
        }


        /// <summary>
        /// The handler returns the connection state that results, which the form stores as
        /// IsConnected.
        /// </summary>
        public delegate bool ConnectionStatusChangedDelegate(bool connect);
        public event ConnectionStatusChangedDelegate ConnectionStatusChanged;

        /// <summary>
        /// Every call carries the full set of ADC settings; the four change flags tell which group
        /// the user applied. The combo-box values are passed as SelectedIndex.
        /// </summary>
        public delegate bool ADCParametersChangedDelegate(int offset, int gain, bool cdsEnable, int cdsTimming, bool rlcEnable, int rlcV, int rlcDac, bool mode3, int pgaScale, bool outputInvert, bool changeGain, bool changeCDS, bool changeRLC, bool changeADV);
        public event ADCParametersChangedDelegate ADCParametersChanged;

        public delegate bool IsG4ChangedDelegate(bool isG4);
        public event IsG4ChangedDelegate IsG4Changed;

        public delegate void CoolingChangedDelegate(bool on);
        public event CoolingChangedDelegate CoolingChanged;

        public delegate void DutyCycleChangedDelegate(int value);
        public event DutyCycleChangedDelegate DutyCycleChanged;

        public delegate void OverScanChangedDelegate(bool useVertical, bool useHorizontal);
        public event OverScanChangedDelegate OverScanChanged;

        public delegate void FastReadoutChangedDelegate(bool fastReadout);
        public event FastReadoutChangedDelegate FastReadoutChanged;

        private Engine EG;
        private bool IsConnected;
        /// <summary>
        /// True while SetFastReadout sets the check box, so its CheckedChanged handler does not
        /// raise FastReadoutChanged back to the caller.
        /// </summary>
        private bool CodeChange;

        public FormCameraControl(Engine eg)
        {
            this.InitializeComponent();
            this.IsConnected = false;
            this.EG = eg;
            this.EG.NewTemperature += new Engine.NewTemperatureDelegate(EG_NewTemperature);

            this.CodeChange = false;

            FormsCollection.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            FormsCollection.Remove(this);
            // Detaching keeps the engine from calling into a disposed form.
            this.EG.NewTemperature -= new Engine.NewTemperatureDelegate(EG_NewTemperature);
        }

        private void EG_NewTemperature(double temperature, double target, double power)
        {
            // The event may fire on an engine thread; the call is re-posted to the UI thread. If
            // Invoke throws, for example after the handle is gone, the reading is dropped.
            if (this.InvokeRequired)
            {
                Engine.NewTemperatureDelegate d = new Engine.NewTemperatureDelegate(EG_NewTemperature);
                try { this.Invoke(d, new object[] { temperature, target, power }); }
                catch (Exception) { }
                return;
            }

            this.textBoxTemperature.Text = Math.Round(temperature, 1).ToString();
            // Power arrives as a fraction: 0.437 becomes 43.7, rounds to 44 and shows as the
            // translated label text followed by " 44%".
            this.labelCoolingPwr.Text = Translations.Get("T_0005") + " " + Math.Round((power * 100), 0).ToString() + "%";
        }

        public void SetFastReadout(bool fastreadout)
        {
            // Call when the user toggles between 1xbin and fastreadout mode
            this.CodeChange = true;
            // Setting Checked fires CheckedChanged, which returns early while CodeChange is true.
            this.checkBoxFastReadout.Checked = fastreadout;
            this.CodeChange = false;
        }

        private void FormCameraControl_Load(object sender, EventArgs e)
        {
            // Defaults: PGA "Full Scale Positive", RLC DAC "VDD", CDS timing "Normal"; these
            // indices are what ChangeADC sends.
            this.comboBoxPGA.SelectedIndex = 2;
            this.comboBoxRLCDAC.SelectedIndex = 0;
            this.comboBoxCDSTimming.SelectedIndex = 1;
        }

        private void bt_connect_Click(object sender, EventArgs e)
        {
            // Requests the opposite of the camera's current state, so the same button both
            // connects and disconnects.
            this.IsConnected = this.ConnectionStatusChanged(!this.EG.Camera.IsConnected());
            this.UpdateStatus(this.IsConnected);
        }

        public void UpdateStatus(bool isConnected)
        {
            this.IsConnected = isConnected;

            if (this.IsConnected)
            {
                this.bt_connect.Text = Translations.Get("T_0003");
                // G4 models get reversed readout pins; every other model gets normal pins.
                byte type = this.EG.Camera.GetModel();
                if (type == (byte)CameraModel.ModelG4Mono || type == (byte)CameraModel.ModelG4Color)
                {
                    this.label10.Text = Translations.Get("T_1000");
                    this.EG.Camera.SetReverseReadoutPins(true);
                }
                else
                {
                    this.label10.Text = Translations.Get("T_1001");
                    this.EG.Camera.SetReverseReadoutPins(false);
                }
            }
            else
            {
                // The button's Tag holds the translation key of its disconnected caption.
                this.bt_connect.Text = Translations.Get(this.bt_connect.Tag);
            }
            this.label10.Visible = isConnected;
            this.groupBox2.Enabled = isConnected;
            this.groupBox3.Enabled = isConnected;
            this.checkBoxFastReadout.Enabled = isConnected;
            this.checkBoxIsG4.Enabled = isConnected;
            // Runs in both branches, so the cooler controls follow the camera's reported state
            // after each connection change.
            this.RefreshCoolingStatus();
        }

        private void checkBoxCDS_CheckedChanged(object sender, EventArgs e)
        {
            this.comboBoxCDSTimming.Enabled = this.checkBoxCDS.Checked;
        }

        private void checkBoxRLC_CheckedChanged(object sender, EventArgs e)
        {
            this.numericUpDownRLCV.Enabled = this.checkBoxRLC.Checked;
            this.comboBoxRLCDAC.Enabled = this.checkBoxRLC.Checked;
        }

        private void ChangeADC(bool changeGain, bool changeCDS, bool changeRLC, bool changeADV)
        {
            // For example, the Change RLC button sends every current value with only changeRLC
            // true.
            this.ADCParametersChanged((int)this.numericUpDownOffset.Value, (int)this.numericUpDownGain.Value, this.checkBoxCDS.Checked, this.comboBoxCDSTimming.SelectedIndex, this.checkBoxRLC.Checked, (int)this.numericUpDownRLCV.Value, this.comboBoxRLCDAC.SelectedIndex, this.checkBoxMode3.Checked, this.comboBoxPGA.SelectedIndex, this.checkBoxInvertOutput.Checked, changeGain, changeCDS, changeRLC, changeADV);
        }

        private void bt_apply_Click(object sender, EventArgs e)
        {
            this.ChangeADC(true, false, false, false);
        }

        private void bt_changeRLC_Click(object sender, EventArgs e)
        {
            this.ChangeADC(false, false, true, false);
        }

        private void bt_change_CDS_Click(object sender, EventArgs e)
        {
            this.ChangeADC(false, true, false, false);
        }

        private void bt_change_ADV_Click(object sender, EventArgs e)
        {
            this.ChangeADC(false, false, false, true);
        }

        private void bt_peltierOn_Click(object sender, EventArgs e)
        {
            this.CoolingChanged(true);
            this.RefreshCoolingStatus();
        }

        private void bt_peltier_off_Click(object sender, EventArgs e)
        {
            this.CoolingChanged(false);
            this.RefreshCoolingStatus();
        }

        private void bt_duty_Click(object sender, EventArgs e)
        {
            this.DutyCycleChanged((int)this.numericUpDownDutyCycle.Value);
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            this.OverScanChanged(this.checkBox1.Checked, this.checkBox2.Checked);
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            this.OverScanChanged(this.checkBox1.Checked, this.checkBox2.Checked);
        }

        private void checkBoxFastReadout_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes made through SetFastReadout.
            if (this.CodeChange) return;
            this.FastReadoutChanged(this.checkBoxFastReadout.Checked);
        }

        private void bt_setTargetTemp_Click(object sender, EventArgs e)
        {
            // The designer limits the target to -20 through 25; the decimal is converted to double
            // for the camera.
            this.EG.Camera.SetSetPointTemperature((double)this.numericUpDownTargetTemp.Value);
        }

        private void RefreshCoolingStatus()
        {
            // The cooler state is read back from the camera instead of being tracked here: when
            // on, the target controls, power label and Off button are enabled and On is disabled;
            // when off, the reverse.
            bool state = this.EG.Camera.IsCoolerOn();
            this.label9.Enabled = state;
            this.numericUpDownTargetTemp.Enabled = state;
            this.bt_setTargetTemp.Enabled = state;
            this.bt_peltierOn.Enabled = !state;
            this.bt_peltier_off.Enabled = state;
            this.labelCoolingPwr.Visible = state;
        }

        private void FormCameraControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling keeps the form and its engine subscription alive; the host decides what
            // hiding means.
            e.Cancel = true;
            this.FormHidden();
        }

        private void checkBoxIsG4_CheckedChanged(object sender, EventArgs e)
        {
            // Overrides the pin direction UpdateStatus chose from the model until the next
            // connection change.
            this.EG.Camera.SetReverseReadoutPins(this.checkBoxIsG4.Checked);
        }
    }
}

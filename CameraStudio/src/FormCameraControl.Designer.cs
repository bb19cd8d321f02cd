namespace CameraStudio
{
    partial class FormCameraControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCameraControl));
            this.label8 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxFastReadout = new NVCheckBox();
            this.checkBoxIsG4 = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new NVGroupBox();
            this.checkBox2 = new NVCheckBox();
            this.checkBox1 = new NVCheckBox();
            this.groupBox5 = new NVGroupBox();
            this.comboBoxRLCDAC = new NVComboBox();
            this.bt_changeRLC = new NVButton();
            this.checkBoxRLC = new NVCheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUpDownRLCV = new NVNumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.bt_duty = new NVButton();
            this.groupBox4 = new NVGroupBox();
            this.comboBoxCDSTimming = new NVComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.bt_change_CDS = new NVButton();
            this.checkBoxCDS = new NVCheckBox();
            this.groupBox3 = new NVGroupBox();
            this.numericUpDownOffset = new NVNumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownGain = new NVNumericUpDown();
            this.comboBoxPGA = new NVComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.bt_apply = new NVButton();
            this.numericUpDownDutyCycle = new NVNumericUpDown();
            this.groupBox2 = new NVGroupBox();
            this.labelCoolingPwr = new System.Windows.Forms.Label();
            this.numericUpDownTargetTemp = new NVNumericUpDown();
            this.bt_setTargetTemp = new NVButton();
            this.label9 = new System.Windows.Forms.Label();
            this.bt_peltier_off = new NVButton();
            this.textBoxTemperature = new NVTextBox();
            this.bt_peltierOn = new NVButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new NVGroupBox();
            this.bt_change_ADV = new NVButton();
            this.checkBoxInvertOutput = new NVCheckBox();
            this.checkBoxMode3 = new NVCheckBox();
            this.bt_connect = new NVButton();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRLCV)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDutyCycle)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTargetTemp)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(213, 451);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(54, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "Power (%)";
            this.label8.Visible = false;
            // 
            // toolTip1
            // 
            this.toolTip1.ToolTipTitle = "Tip";
            // 
            // checkBoxFastReadout
            // 
            this.checkBoxFastReadout.AutoSize = true;
            this.checkBoxFastReadout.Enabled = false;
            this.checkBoxFastReadout.Location = new System.Drawing.Point(12, 230);
            this.checkBoxFastReadout.Name = "checkBoxFastReadout";
            this.checkBoxFastReadout.Size = new System.Drawing.Size(90, 17);
            this.checkBoxFastReadout.TabIndex = 12;
            this.checkBoxFastReadout.Tag = "T_0014";
            this.checkBoxFastReadout.Text = "Fast Readout";
            this.toolTip1.SetToolTip(this.checkBoxFastReadout, "Fast Readout is useful for focusing or target framing.\r\nIt consists on a 1x2 binning with automatic vertical interpolation \r\nto look like a 1x1 bin.");
            this.checkBoxFastReadout.UseVisualStyleBackColor = false;
            this.checkBoxFastReadout.CheckedChanged += new System.EventHandler(this.checkBoxFastReadout_CheckedChanged);
            // 
            // checkBoxIsG4
            // 
            this.checkBoxIsG4.AutoSize = true;
            this.checkBoxIsG4.Enabled = false;
            this.checkBoxIsG4.Location = new System.Drawing.Point(134, 230);
            this.checkBoxIsG4.Name = "checkBoxIsG4";
            this.checkBoxIsG4.Size = new System.Drawing.Size(69, 17);
            this.checkBoxIsG4.TabIndex = 23;
            this.checkBoxIsG4.Text = "G4 mode";
            this.checkBoxIsG4.UseVisualStyleBackColor = true;
            this.checkBoxIsG4.Visible = false;
            this.checkBoxIsG4.CheckedChanged += new System.EventHandler(this.checkBoxIsG4_CheckedChanged);
            // 
            // groupBox6
            // 
            this.groupBox6.BackColor = System.Drawing.Color.Transparent;
            this.groupBox6.Controls.Add(this.checkBox2);
            this.groupBox6.Controls.Add(this.checkBox1);
            this.groupBox6.Location = new System.Drawing.Point(12, 400);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(182, 84);
            this.groupBox6.TabIndex = 11;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "OverScan";
            this.groupBox6.Visible = false;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(20, 50);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(73, 17);
            this.checkBox2.TabIndex = 1;
            this.checkBox2.Text = "Horizontal";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(20, 27);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(61, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Vertical";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.comboBoxRLCDAC);
            this.groupBox5.Controls.Add(this.bt_changeRLC);
            this.groupBox5.Controls.Add(this.checkBoxRLC);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.numericUpDownRLCV);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Location = new System.Drawing.Point(200, 294);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(173, 138);
            this.groupBox5.TabIndex = 10;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "RLC";
            this.groupBox5.Visible = false;
            // 
            // comboBoxRLCDAC
            // 
            this.comboBoxRLCDAC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRLCDAC.Enabled = false;
            this.comboBoxRLCDAC.FormattingEnabled = true;
            this.comboBoxRLCDAC.Items.AddRange(new object[] {
            "VDD",
            "VRT"});
            this.comboBoxRLCDAC.Location = new System.Drawing.Point(98, 73);
            this.comboBoxRLCDAC.Name = "comboBoxRLCDAC";
            this.comboBoxRLCDAC.Size = new System.Drawing.Size(55, 21);
            this.comboBoxRLCDAC.TabIndex = 13;
            // 
            // bt_changeRLC
            // 
            this.bt_changeRLC.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_changeRLC.Location = new System.Drawing.Point(45, 101);
            this.bt_changeRLC.Name = "bt_changeRLC";
            this.bt_changeRLC.Size = new System.Drawing.Size(82, 23);
            this.bt_changeRLC.TabIndex = 21;
            this.bt_changeRLC.Text = "Change RLC";
            this.bt_changeRLC.UseVisualStyleBackColor = true;
            this.bt_changeRLC.Click += new System.EventHandler(this.bt_changeRLC_Click);
            // 
            // checkBoxRLC
            // 
            this.checkBoxRLC.AutoSize = true;
            this.checkBoxRLC.Location = new System.Drawing.Point(5, 24);
            this.checkBoxRLC.Name = "checkBoxRLC";
            this.checkBoxRLC.Size = new System.Drawing.Size(89, 17);
            this.checkBoxRLC.TabIndex = 10;
            this.checkBoxRLC.Text = "RLC Enabled";
            this.checkBoxRLC.UseVisualStyleBackColor = true;
            this.checkBoxRLC.CheckedChanged += new System.EventHandler(this.checkBoxRLC_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(4, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 13);
            this.label5.TabIndex = 11;
            this.label5.Text = "RLC Voltage";
            // 
            // numericUpDownRLCV
            // 
            this.numericUpDownRLCV.BackColor = System.Drawing.SystemColors.Control;
            this.numericUpDownRLCV.Enabled = false;
            this.numericUpDownRLCV.Location = new System.Drawing.Point(77, 47);
            this.numericUpDownRLCV.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.numericUpDownRLCV.Name = "numericUpDownRLCV";
            this.numericUpDownRLCV.Size = new System.Drawing.Size(76, 20);
            this.numericUpDownRLCV.TabIndex = 12;
            this.numericUpDownRLCV.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDownRLCV.Value = new decimal(new int[] {
            31,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 76);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(88, 13);
            this.label6.TabIndex = 14;
            this.label6.Text = "RLC DAC Range";
            // 
            // bt_duty
            // 
            this.bt_duty.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_duty.Location = new System.Drawing.Point(222, 473);
            this.bt_duty.Name = "bt_duty";
            this.bt_duty.Size = new System.Drawing.Size(110, 23);
            this.bt_duty.TabIndex = 22;
            this.bt_duty.Text = "Set Peltier Power";
            this.bt_duty.UseVisualStyleBackColor = true;
            this.bt_duty.Visible = false;
            this.bt_duty.Click += new System.EventHandler(this.bt_duty_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.comboBoxCDSTimming);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Controls.Add(this.bt_change_CDS);
            this.groupBox4.Controls.Add(this.checkBoxCDS);
            this.groupBox4.Location = new System.Drawing.Point(12, 262);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(173, 94);
            this.groupBox4.TabIndex = 9;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "CDS";
            this.groupBox4.Visible = false;
            // 
            // comboBoxCDSTimming
            // 
            this.comboBoxCDSTimming.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCDSTimming.FormattingEnabled = true;
            this.comboBoxCDSTimming.Items.AddRange(new object[] {
            "Advance 1",
            "Normal",
            "Retard 1",
            "Retard 2"});
            this.comboBoxCDSTimming.Location = new System.Drawing.Point(73, 34);
            this.comboBoxCDSTimming.Name = "comboBoxCDSTimming";
            this.comboBoxCDSTimming.Size = new System.Drawing.Size(80, 21);
            this.comboBoxCDSTimming.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 37);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "CDS Timing";
            // 
            // bt_change_CDS
            // 
            this.bt_change_CDS.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_change_CDS.Location = new System.Drawing.Point(44, 61);
            this.bt_change_CDS.Name = "bt_change_CDS";
            this.bt_change_CDS.Size = new System.Drawing.Size(83, 23);
            this.bt_change_CDS.TabIndex = 20;
            this.bt_change_CDS.Text = "ChangeCDS";
            this.bt_change_CDS.UseVisualStyleBackColor = true;
            this.bt_change_CDS.Click += new System.EventHandler(this.bt_change_CDS_Click);
            // 
            // checkBoxCDS
            // 
            this.checkBoxCDS.AutoSize = true;
            this.checkBoxCDS.Checked = true;
            this.checkBoxCDS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCDS.Location = new System.Drawing.Point(7, 17);
            this.checkBoxCDS.Name = "checkBoxCDS";
            this.checkBoxCDS.Size = new System.Drawing.Size(84, 17);
            this.checkBoxCDS.TabIndex = 18;
            this.checkBoxCDS.Text = "CDS Enable";
            this.checkBoxCDS.UseVisualStyleBackColor = true;
            this.checkBoxCDS.CheckedChanged += new System.EventHandler(this.checkBoxCDS_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = System.Drawing.Color.Transparent;
            this.groupBox3.Controls.Add(this.numericUpDownOffset);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.numericUpDownGain);
            this.groupBox3.Controls.Add(this.comboBoxPGA);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.bt_apply);
            this.groupBox3.Enabled = false;
            this.groupBox3.Location = new System.Drawing.Point(12, 153);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(189, 71);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.groupBox3.Tag = "T_0011";
            this.groupBox3.Text = "Gain";
            // 
            // numericUpDownOffset
            // 
            this.numericUpDownOffset.BackColor = System.Drawing.SystemColors.Control;
            this.numericUpDownOffset.Location = new System.Drawing.Point(44, 19);
            this.numericUpDownOffset.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownOffset.Name = "numericUpDownOffset";
            this.numericUpDownOffset.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownOffset.TabIndex = 3;
            this.numericUpDownOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDownOffset.Value = new decimal(new int[] {
            127,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(-44, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 4;
            this.label2.Tag = "T_0012";
            this.label2.Text = "Offset";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(-44, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 6;
            this.label3.Tag = "T_0013";
            this.label3.Text = "Gain";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numericUpDownGain
            // 
            this.numericUpDownGain.BackColor = System.Drawing.SystemColors.Control;
            this.numericUpDownGain.Location = new System.Drawing.Point(44, 45);
            this.numericUpDownGain.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownGain.Name = "numericUpDownGain";
            this.numericUpDownGain.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownGain.TabIndex = 7;
            this.numericUpDownGain.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDownGain.Value = new decimal(new int[] {
            185,
            0,
            0,
            0});
            // 
            // comboBoxPGA
            // 
            this.comboBoxPGA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPGA.FormattingEnabled = true;
            this.comboBoxPGA.Items.AddRange(new object[] {
            "Zero Output (bipolar video)",
            "Zero Output",
            "Full Scale Positive",
            "Full Scale Negative"});
            this.comboBoxPGA.Location = new System.Drawing.Point(69, 71);
            this.comboBoxPGA.Name = "comboBoxPGA";
            this.comboBoxPGA.Size = new System.Drawing.Size(84, 21);
            this.comboBoxPGA.TabIndex = 16;
            this.comboBoxPGA.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 74);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(59, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "PGA Scale";
            this.label7.Visible = false;
            // 
            // bt_apply
            // 
            this.bt_apply.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_apply.Location = new System.Drawing.Point(94, 42);
            this.bt_apply.Name = "bt_apply";
            this.bt_apply.Size = new System.Drawing.Size(76, 23);
            this.bt_apply.TabIndex = 5;
            this.bt_apply.Text = "Change gain";
            this.bt_apply.UseVisualStyleBackColor = true;
            this.bt_apply.Click += new System.EventHandler(this.bt_apply_Click);
            // 
            // numericUpDownDutyCycle
            // 
            this.numericUpDownDutyCycle.BackColor = System.Drawing.SystemColors.Control;
            this.numericUpDownDutyCycle.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownDutyCycle.Location = new System.Drawing.Point(277, 449);
            this.numericUpDownDutyCycle.Name = "numericUpDownDutyCycle";
            this.numericUpDownDutyCycle.Size = new System.Drawing.Size(57, 20);
            this.numericUpDownDutyCycle.TabIndex = 21;
            this.numericUpDownDutyCycle.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.numericUpDownDutyCycle.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox2.Controls.Add(this.labelCoolingPwr);
            this.groupBox2.Controls.Add(this.numericUpDownTargetTemp);
            this.groupBox2.Controls.Add(this.bt_setTargetTemp);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.bt_peltier_off);
            this.groupBox2.Controls.Add(this.textBoxTemperature);
            this.groupBox2.Controls.Add(this.bt_peltierOn);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Enabled = false;
            this.groupBox2.Location = new System.Drawing.Point(12, 42);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(197, 105);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Tag = "T_0004";
            this.groupBox2.Text = "Cooling";
            // 
            // labelCoolingPwr
            // 
            this.labelCoolingPwr.AutoSize = true;
            this.labelCoolingPwr.Location = new System.Drawing.Point(104, 1);
            this.labelCoolingPwr.Name = "labelCoolingPwr";
            this.labelCoolingPwr.Size = new System.Drawing.Size(37, 13);
            this.labelCoolingPwr.TabIndex = 15;
            this.labelCoolingPwr.Tag = "T_0005";
            this.labelCoolingPwr.Text = "Power";
            this.labelCoolingPwr.Visible = false;
            // 
            // numericUpDownTargetTemp
            // 
            this.numericUpDownTargetTemp.BackColor = System.Drawing.SystemColors.Control;
            this.numericUpDownTargetTemp.Enabled = false;
            this.numericUpDownTargetTemp.Location = new System.Drawing.Point(75, 77);
            this.numericUpDownTargetTemp.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.numericUpDownTargetTemp.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            this.numericUpDownTargetTemp.Name = "numericUpDownTargetTemp";
            this.numericUpDownTargetTemp.Size = new System.Drawing.Size(46, 20);
            this.numericUpDownTargetTemp.TabIndex = 14;
            // 
            // bt_setTargetTemp
            // 
            this.bt_setTargetTemp.Enabled = false;
            this.bt_setTargetTemp.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_setTargetTemp.Location = new System.Drawing.Point(127, 74);
            this.bt_setTargetTemp.Name = "bt_setTargetTemp";
            this.bt_setTargetTemp.Size = new System.Drawing.Size(64, 23);
            this.bt_setTargetTemp.TabIndex = 13;
            this.bt_setTargetTemp.Tag = "T_0010";
            this.bt_setTargetTemp.Text = "Set";
            this.bt_setTargetTemp.UseVisualStyleBackColor = true;
            this.bt_setTargetTemp.Click += new System.EventHandler(this.bt_setTargetTemp_Click);
            // 
            // label9
            // 
            this.label9.Enabled = false;
            this.label9.Location = new System.Drawing.Point(7, 80);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(62, 13);
            this.label9.TabIndex = 13;
            this.label9.Tag = "T_0009";
            this.label9.Text = "Target(ºC)";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // bt_peltier_off
            // 
            this.bt_peltier_off.Enabled = false;
            this.bt_peltier_off.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_peltier_off.Location = new System.Drawing.Point(97, 45);
            this.bt_peltier_off.Name = "bt_peltier_off";
            this.bt_peltier_off.Size = new System.Drawing.Size(94, 23);
            this.bt_peltier_off.TabIndex = 7;
            this.bt_peltier_off.Tag = "T_0008";
            this.bt_peltier_off.Text = "Cooler Off";
            this.bt_peltier_off.UseVisualStyleBackColor = true;
            this.bt_peltier_off.Click += new System.EventHandler(this.bt_peltier_off_Click);
            // 
            // textBoxTemperature
            // 
            this.textBoxTemperature.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxTemperature.Location = new System.Drawing.Point(146, 19);
            this.textBoxTemperature.Name = "textBoxTemperature";
            this.textBoxTemperature.ReadOnly = true;
            this.textBoxTemperature.Size = new System.Drawing.Size(43, 20);
            this.textBoxTemperature.TabIndex = 2;
            // 
            // bt_peltierOn
            // 
            this.bt_peltierOn.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_peltierOn.Location = new System.Drawing.Point(8, 45);
            this.bt_peltierOn.Name = "bt_peltierOn";
            this.bt_peltierOn.Size = new System.Drawing.Size(85, 23);
            this.bt_peltierOn.TabIndex = 6;
            this.bt_peltierOn.Tag = "T_0007";
            this.bt_peltierOn.Text = "Cooler On";
            this.bt_peltierOn.UseVisualStyleBackColor = true;
            this.bt_peltierOn.Click += new System.EventHandler(this.bt_peltierOn_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 13);
            this.label1.TabIndex = 1;
            this.label1.Tag = "T_0006";
            this.label1.Text = "CCD Temperature";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.bt_change_ADV);
            this.groupBox1.Controls.Add(this.checkBoxInvertOutput);
            this.groupBox1.Controls.Add(this.checkBoxMode3);
            this.groupBox1.Location = new System.Drawing.Point(245, 61);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(182, 106);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced parameters";
            this.groupBox1.Visible = false;
            // 
            // bt_change_ADV
            // 
            this.bt_change_ADV.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_change_ADV.Location = new System.Drawing.Point(44, 69);
            this.bt_change_ADV.Name = "bt_change_ADV";
            this.bt_change_ADV.Size = new System.Drawing.Size(83, 23);
            this.bt_change_ADV.TabIndex = 22;
            this.bt_change_ADV.Text = "Change Adv";
            this.bt_change_ADV.UseVisualStyleBackColor = true;
            this.bt_change_ADV.Click += new System.EventHandler(this.bt_change_ADV_Click);
            // 
            // checkBoxInvertOutput
            // 
            this.checkBoxInvertOutput.AutoSize = true;
            this.checkBoxInvertOutput.Location = new System.Drawing.Point(11, 43);
            this.checkBoxInvertOutput.Name = "checkBoxInvertOutput";
            this.checkBoxInvertOutput.Size = new System.Drawing.Size(86, 17);
            this.checkBoxInvertOutput.TabIndex = 19;
            this.checkBoxInvertOutput.Text = "Invert output";
            this.checkBoxInvertOutput.UseVisualStyleBackColor = true;
            // 
            // checkBoxMode3
            // 
            this.checkBoxMode3.AutoSize = true;
            this.checkBoxMode3.Location = new System.Drawing.Point(11, 22);
            this.checkBoxMode3.Name = "checkBoxMode3";
            this.checkBoxMode3.Size = new System.Drawing.Size(98, 17);
            this.checkBoxMode3.TabIndex = 15;
            this.checkBoxMode3.Text = "Mode 3 Enable";
            this.checkBoxMode3.UseVisualStyleBackColor = true;
            // 
            // bt_connect
            // 
            this.bt_connect.ForeColor = System.Drawing.SystemColors.WindowText;
            this.bt_connect.Location = new System.Drawing.Point(12, 12);
            this.bt_connect.Name = "bt_connect";
            this.bt_connect.Size = new System.Drawing.Size(101, 23);
            this.bt_connect.TabIndex = 0;
            this.bt_connect.Tag = "T_0002";
            this.bt_connect.Text = "Connect";
            this.bt_connect.UseVisualStyleBackColor = true;
            this.bt_connect.Click += new System.EventHandler(this.bt_connect_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(124, 17);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(75, 13);
            this.label10.TabIndex = 24;
            this.label10.Text = "G3 connected";
            this.label10.Visible = false;
            // 
            // FormCameraControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 522);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.checkBoxIsG4);
            this.Controls.Add(this.checkBoxFastReadout);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.bt_duty);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.numericUpDownDutyCycle);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.bt_connect);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(600, 600);
            this.MinimumSize = new System.Drawing.Size(250, 330);
            this.Name = "FormCameraControl";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Tag = "T_0001";
            this.Text = "Camera control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCameraControl_FormClosing);
            this.Load += new System.EventHandler(this.FormCameraControl_Load);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRLCV)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDutyCycle)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTargetTemp)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private NVButton bt_connect;
        private System.Windows.Forms.Label label1;
        private NVTextBox textBoxTemperature;
        private NVNumericUpDown numericUpDownOffset;
        private System.Windows.Forms.Label label2;
        private NVGroupBox groupBox1;
        private NVNumericUpDown numericUpDownGain;
        private System.Windows.Forms.Label label3;
        private NVButton bt_apply;
        private NVCheckBox checkBoxCDS;
        private System.Windows.Forms.Label label7;
        private NVComboBox comboBoxPGA;
        private NVCheckBox checkBoxMode3;
        private System.Windows.Forms.Label label6;
        private NVComboBox comboBoxRLCDAC;
        private NVNumericUpDown numericUpDownRLCV;
        private System.Windows.Forms.Label label5;
        private NVCheckBox checkBoxRLC;
        private System.Windows.Forms.Label label4;
        private NVComboBox comboBoxCDSTimming;
        private NVCheckBox checkBoxInvertOutput;
        private NVButton bt_change_ADV;
        private NVButton bt_changeRLC;
        private NVButton bt_change_CDS;
        private NVButton bt_peltierOn;
        private NVGroupBox groupBox2;
        private NVButton bt_peltier_off;
        private NVButton bt_duty;
        private System.Windows.Forms.Label label8;
        private NVNumericUpDown numericUpDownDutyCycle;
        private NVGroupBox groupBox3;
        private NVGroupBox groupBox4;
        private NVGroupBox groupBox5;
        private NVGroupBox groupBox6;
        private NVCheckBox checkBox2;
        private NVCheckBox checkBox1;
        private NVCheckBox checkBoxFastReadout;
        private NVNumericUpDown numericUpDownTargetTemp;
        private NVButton bt_setTargetTemp;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label labelCoolingPwr;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox checkBoxIsG4;
        private System.Windows.Forms.Label label10;
    }
}

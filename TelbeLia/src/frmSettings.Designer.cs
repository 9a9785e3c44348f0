namespace TelbeLia
{
    partial class frmSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
            this.label3 = new System.Windows.Forms.Label();
            this.utAgTimeOff = new HERO_UnitText.UnitRichTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.utAgTimeOn = new HERO_UnitText.UnitRichTextBox();
            this.lblMaxSmultaneous = new System.Windows.Forms.Label();
            this.checkCanSensor = new System.Windows.Forms.CheckBox();
            this.txtStartStopSpeedPerc = new HERO_UnitText.UnitRichTextBox();
            this.checkCupSensor = new System.Windows.Forms.CheckBox();
            this.lblStartStopSpeedPerc = new System.Windows.Forms.Label();
            this.lblAcceleretionRamp = new System.Windows.Forms.Label();
            this.txtAcceleretionRamp = new HERO_UnitText.UnitRichTextBox();
            this.lblCupTimeOut = new System.Windows.Forms.Label();
            this.txtCupTimeOut = new HERO_UnitText.UnitRichTextBox();
            this.lblDecelerationRamp = new System.Windows.Forms.Label();
            this.txtDecelerationRamp = new HERO_UnitText.UnitRichTextBox();
            this.lblPumpBoostTime = new System.Windows.Forms.Label();
            this.txtMaxSimultaneous = new HERO_UnitText.UnitRichTextBox();
            this.txtDefaultBoostTime = new HERO_UnitText.UnitRichTextBox();
            this.lblNofCanisters = new System.Windows.Forms.Label();
            this.txtNumberOfCanisters = new HERO_UnitText.UnitRichTextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnExit = new System.Windows.Forms.Button();
            this.btnDedicatedPump = new System.Windows.Forms.Button();
            this.tabSettings = new System.Windows.Forms.TabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.grAgitation = new System.Windows.Forms.GroupBox();
            this.unitRichTextBox2 = new HERO_UnitText.UnitRichTextBox();
            this.unitRichTextBox1 = new HERO_UnitText.UnitRichTextBox();
            this.grEquipment = new System.Windows.Forms.GroupBox();
            this.checkOpenCloseCapEveryDispense = new System.Windows.Forms.CheckBox();
            this.btnAdvancedCanisters = new System.Windows.Forms.Button();
            this.cboFormulationSortingMode = new System.Windows.Forms.ComboBox();
            this.lblFormulationSortingMode = new System.Windows.Forms.Label();
            this.tpPumps = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnPurgeSettings = new System.Windows.Forms.Button();
            this.tpElevator = new System.Windows.Forms.TabPage();
            this.grElevator = new System.Windows.Forms.GroupBox();
            this.checkElevatorEncoder = new System.Windows.Forms.CheckBox();
            this.cboElevatorMovementMode = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.checkElevatorEnabled = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtElevatorTimeOut = new HERO_UnitText.UnitRichTextBox();
            this.txtElevatorCanSensorDealy = new HERO_UnitText.UnitRichTextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.grElevatorEncoder = new System.Windows.Forms.GroupBox();
            this.label23 = new System.Windows.Forms.Label();
            this.utElevatorEncoderFactor = new HERO_UnitText.UnitRichTextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.utElevatorEncoderMaxHeight = new HERO_UnitText.UnitRichTextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.unitRichTextBox3 = new HERO_UnitText.UnitRichTextBox();
            this.utElevatorEncoderDelayAfterCanSensor = new HERO_UnitText.UnitRichTextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.unitRichTextBox5 = new HERO_UnitText.UnitRichTextBox();
            this.utElevatorEncoderTimeOut = new HERO_UnitText.UnitRichTextBox();
            this.tpScale = new System.Windows.Forms.TabPage();
            this.grScale = new System.Windows.Forms.GroupBox();
            this.grScaleSettings = new System.Windows.Forms.GroupBox();
            this.cboCombinedMode = new System.Windows.Forms.ComboBox();
            this.checkUseRealTimeGravimetric = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.utScaleDigits = new HERO_UnitText.UnitRichTextBox();
            this.checkScaleAutodetectDigits = new System.Windows.Forms.CheckBox();
            this.utScaleSteadyTolerance = new HERO_UnitText.UnitRichTextBox();
            this.utScaleTareTolerance = new HERO_UnitText.UnitRichTextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.cboScaleHandshake = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cboScaleStopBits = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cboScaleDataBits = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cboScaleParity = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cboScaleBaudRate = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cboScalePort = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnTestScale = new System.Windows.Forms.Button();
            this.cboScale = new System.Windows.Forms.ComboBox();
            this.cboDispensingTypeOrder = new System.Windows.Forms.ComboBox();
            this.cboDispensingType = new System.Windows.Forms.ComboBox();
            this.label19 = new System.Windows.Forms.Label();
            this.lblScaleSelection = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tabSettings.SuspendLayout();
            this.tpGeneral.SuspendLayout();
            this.grAgitation.SuspendLayout();
            this.grEquipment.SuspendLayout();
            this.tpPumps.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tpElevator.SuspendLayout();
            this.grElevator.SuspendLayout();
            this.grElevatorEncoder.SuspendLayout();
            this.tpScale.SuspendLayout();
            this.grScale.SuspendLayout();
            this.grScaleSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label3.Location = new System.Drawing.Point(11, 59);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(349, 18);
            this.label3.TabIndex = 106;
            this.label3.Text = "Time Off";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // utAgTimeOff
            // 
            this.utAgTimeOff.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utAgTimeOff.FixedHeight = false;
            this.utAgTimeOff.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOff.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOff.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utAgTimeOff.Location = new System.Drawing.Point(111, 79);
            this.utAgTimeOff.Margin = new System.Windows.Forms.Padding(2);
            this.utAgTimeOff.MaxLimit = 0D;
            this.utAgTimeOff.MaxLimitEnable = false;
            this.utAgTimeOff.MaxLimitIncluded = true;
            this.utAgTimeOff.MinLimit = 0D;
            this.utAgTimeOff.MinLimitEnable = true;
            this.utAgTimeOff.MinLimitIncluded = true;
            this.utAgTimeOff.Multiline = false;
            this.utAgTimeOff.Name = "utAgTimeOff";
            this.utAgTimeOff.Number = 0D;
            this.utAgTimeOff.NumberG = 0D;
            this.utAgTimeOff.NumberMl = 0D;
            this.utAgTimeOff.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOff.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOff.Size = new System.Drawing.Size(149, 21);
            this.utAgTimeOff.SW = 1D;
            this.utAgTimeOff.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOff.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOff.TabIndex = 107;
            this.utAgTimeOff.Text = "0,0";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label4.Location = new System.Drawing.Point(11, 14);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(349, 18);
            this.label4.TabIndex = 104;
            this.label4.Text = "Time On";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // utAgTimeOn
            // 
            this.utAgTimeOn.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utAgTimeOn.FixedHeight = false;
            this.utAgTimeOn.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOn.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOn.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utAgTimeOn.Location = new System.Drawing.Point(111, 34);
            this.utAgTimeOn.Margin = new System.Windows.Forms.Padding(2);
            this.utAgTimeOn.MaxLimit = 0D;
            this.utAgTimeOn.MaxLimitEnable = false;
            this.utAgTimeOn.MaxLimitIncluded = true;
            this.utAgTimeOn.MinLimit = 0D;
            this.utAgTimeOn.MinLimitEnable = true;
            this.utAgTimeOn.MinLimitIncluded = true;
            this.utAgTimeOn.Multiline = false;
            this.utAgTimeOn.Name = "utAgTimeOn";
            this.utAgTimeOn.Number = 0D;
            this.utAgTimeOn.NumberG = 0D;
            this.utAgTimeOn.NumberMl = 0D;
            this.utAgTimeOn.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOn.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOn.Size = new System.Drawing.Size(149, 21);
            this.utAgTimeOn.SW = 1D;
            this.utAgTimeOn.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utAgTimeOn.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utAgTimeOn.TabIndex = 105;
            this.utAgTimeOn.Text = "0,0";
            // 
            // lblMaxSmultaneous
            // 
            this.lblMaxSmultaneous.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMaxSmultaneous.BackColor = System.Drawing.Color.Transparent;
            this.lblMaxSmultaneous.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMaxSmultaneous.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblMaxSmultaneous.Location = new System.Drawing.Point(11, 181);
            this.lblMaxSmultaneous.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblMaxSmultaneous.Name = "lblMaxSmultaneous";
            this.lblMaxSmultaneous.Size = new System.Drawing.Size(349, 18);
            this.lblMaxSmultaneous.TabIndex = 93;
            this.lblMaxSmultaneous.Text = "Max Simultaneous";
            this.lblMaxSmultaneous.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // checkCanSensor
            // 
            this.checkCanSensor.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkCanSensor.AutoSize = true;
            this.checkCanSensor.BackColor = System.Drawing.Color.Transparent;
            this.checkCanSensor.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkCanSensor.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkCanSensor.Location = new System.Drawing.Point(110, 67);
            this.checkCanSensor.Margin = new System.Windows.Forms.Padding(2);
            this.checkCanSensor.Name = "checkCanSensor";
            this.checkCanSensor.Size = new System.Drawing.Size(111, 21);
            this.checkCanSensor.TabIndex = 79;
            this.checkCanSensor.Text = "Can Sensor";
            this.checkCanSensor.UseVisualStyleBackColor = false;
            // 
            // txtStartStopSpeedPerc
            // 
            this.txtStartStopSpeedPerc.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtStartStopSpeedPerc.FixedHeight = false;
            this.txtStartStopSpeedPerc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtStartStopSpeedPerc.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtStartStopSpeedPerc.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtStartStopSpeedPerc.Location = new System.Drawing.Point(110, 45);
            this.txtStartStopSpeedPerc.Margin = new System.Windows.Forms.Padding(2);
            this.txtStartStopSpeedPerc.MaxLimit = 100D;
            this.txtStartStopSpeedPerc.MaxLimitEnable = true;
            this.txtStartStopSpeedPerc.MaxLimitIncluded = true;
            this.txtStartStopSpeedPerc.MinLimit = 0.01D;
            this.txtStartStopSpeedPerc.MinLimitEnable = true;
            this.txtStartStopSpeedPerc.MinLimitIncluded = true;
            this.txtStartStopSpeedPerc.Multiline = false;
            this.txtStartStopSpeedPerc.Name = "txtStartStopSpeedPerc";
            this.txtStartStopSpeedPerc.Number = 0.01D;
            this.txtStartStopSpeedPerc.NumberG = 0.01D;
            this.txtStartStopSpeedPerc.NumberMl = 0.01D;
            this.txtStartStopSpeedPerc.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtStartStopSpeedPerc.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtStartStopSpeedPerc.Size = new System.Drawing.Size(149, 21);
            this.txtStartStopSpeedPerc.SW = 1D;
            this.txtStartStopSpeedPerc.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtStartStopSpeedPerc.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtStartStopSpeedPerc.TabIndex = 102;
            this.txtStartStopSpeedPerc.Text = "0,01";
            // 
            // checkCupSensor
            // 
            this.checkCupSensor.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkCupSensor.AutoSize = true;
            this.checkCupSensor.BackColor = System.Drawing.Color.Transparent;
            this.checkCupSensor.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkCupSensor.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkCupSensor.Location = new System.Drawing.Point(110, 91);
            this.checkCupSensor.Margin = new System.Windows.Forms.Padding(2);
            this.checkCupSensor.Name = "checkCupSensor";
            this.checkCupSensor.Size = new System.Drawing.Size(155, 21);
            this.checkCupSensor.TabIndex = 80;
            this.checkCupSensor.Text = "Automatic Cupper";
            this.checkCupSensor.UseVisualStyleBackColor = false;
            // 
            // lblStartStopSpeedPerc
            // 
            this.lblStartStopSpeedPerc.BackColor = System.Drawing.Color.Transparent;
            this.lblStartStopSpeedPerc.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartStopSpeedPerc.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblStartStopSpeedPerc.Location = new System.Drawing.Point(12, 25);
            this.lblStartStopSpeedPerc.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblStartStopSpeedPerc.Name = "lblStartStopSpeedPerc";
            this.lblStartStopSpeedPerc.Size = new System.Drawing.Size(349, 18);
            this.lblStartStopSpeedPerc.TabIndex = 101;
            this.lblStartStopSpeedPerc.Text = "Start Stop Speed";
            this.lblStartStopSpeedPerc.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblAcceleretionRamp
            // 
            this.lblAcceleretionRamp.BackColor = System.Drawing.Color.Transparent;
            this.lblAcceleretionRamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAcceleretionRamp.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblAcceleretionRamp.Location = new System.Drawing.Point(12, 76);
            this.lblAcceleretionRamp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblAcceleretionRamp.Name = "lblAcceleretionRamp";
            this.lblAcceleretionRamp.Size = new System.Drawing.Size(349, 18);
            this.lblAcceleretionRamp.TabIndex = 81;
            this.lblAcceleretionRamp.Text = "Acceleration Ramp";
            this.lblAcceleretionRamp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtAcceleretionRamp
            // 
            this.txtAcceleretionRamp.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtAcceleretionRamp.FixedHeight = false;
            this.txtAcceleretionRamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcceleretionRamp.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtAcceleretionRamp.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtAcceleretionRamp.Location = new System.Drawing.Point(110, 96);
            this.txtAcceleretionRamp.Margin = new System.Windows.Forms.Padding(2);
            this.txtAcceleretionRamp.MaxLimit = 0D;
            this.txtAcceleretionRamp.MaxLimitEnable = false;
            this.txtAcceleretionRamp.MaxLimitIncluded = true;
            this.txtAcceleretionRamp.MinLimit = 0D;
            this.txtAcceleretionRamp.MinLimitEnable = true;
            this.txtAcceleretionRamp.MinLimitIncluded = true;
            this.txtAcceleretionRamp.Multiline = false;
            this.txtAcceleretionRamp.Name = "txtAcceleretionRamp";
            this.txtAcceleretionRamp.Number = 0D;
            this.txtAcceleretionRamp.NumberG = 0D;
            this.txtAcceleretionRamp.NumberMl = 0D;
            this.txtAcceleretionRamp.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcceleretionRamp.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtAcceleretionRamp.Size = new System.Drawing.Size(149, 21);
            this.txtAcceleretionRamp.SW = 1D;
            this.txtAcceleretionRamp.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAcceleretionRamp.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtAcceleretionRamp.TabIndex = 82;
            this.txtAcceleretionRamp.Text = "0,0";
            // 
            // lblCupTimeOut
            // 
            this.lblCupTimeOut.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCupTimeOut.BackColor = System.Drawing.Color.Transparent;
            this.lblCupTimeOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCupTimeOut.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblCupTimeOut.Location = new System.Drawing.Point(10, 133);
            this.lblCupTimeOut.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCupTimeOut.Name = "lblCupTimeOut";
            this.lblCupTimeOut.Size = new System.Drawing.Size(349, 18);
            this.lblCupTimeOut.TabIndex = 83;
            this.lblCupTimeOut.Text = "Cupper Time Out";
            this.lblCupTimeOut.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtCupTimeOut
            // 
            this.txtCupTimeOut.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtCupTimeOut.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtCupTimeOut.FixedHeight = false;
            this.txtCupTimeOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCupTimeOut.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtCupTimeOut.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtCupTimeOut.Location = new System.Drawing.Point(110, 153);
            this.txtCupTimeOut.Margin = new System.Windows.Forms.Padding(2);
            this.txtCupTimeOut.MaxLimit = 0D;
            this.txtCupTimeOut.MaxLimitEnable = false;
            this.txtCupTimeOut.MaxLimitIncluded = true;
            this.txtCupTimeOut.MinLimit = 0D;
            this.txtCupTimeOut.MinLimitEnable = true;
            this.txtCupTimeOut.MinLimitIncluded = true;
            this.txtCupTimeOut.Multiline = false;
            this.txtCupTimeOut.Name = "txtCupTimeOut";
            this.txtCupTimeOut.Number = 0D;
            this.txtCupTimeOut.NumberG = 0D;
            this.txtCupTimeOut.NumberMl = 0D;
            this.txtCupTimeOut.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCupTimeOut.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtCupTimeOut.Size = new System.Drawing.Size(149, 21);
            this.txtCupTimeOut.SW = 1D;
            this.txtCupTimeOut.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCupTimeOut.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtCupTimeOut.TabIndex = 84;
            this.txtCupTimeOut.Text = "0,0";
            // 
            // lblDecelerationRamp
            // 
            this.lblDecelerationRamp.BackColor = System.Drawing.Color.Transparent;
            this.lblDecelerationRamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDecelerationRamp.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblDecelerationRamp.Location = new System.Drawing.Point(12, 131);
            this.lblDecelerationRamp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblDecelerationRamp.Name = "lblDecelerationRamp";
            this.lblDecelerationRamp.Size = new System.Drawing.Size(349, 18);
            this.lblDecelerationRamp.TabIndex = 85;
            this.lblDecelerationRamp.Text = "Deceleration Ramp";
            this.lblDecelerationRamp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtDecelerationRamp
            // 
            this.txtDecelerationRamp.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtDecelerationRamp.FixedHeight = false;
            this.txtDecelerationRamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDecelerationRamp.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDecelerationRamp.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtDecelerationRamp.Location = new System.Drawing.Point(110, 151);
            this.txtDecelerationRamp.Margin = new System.Windows.Forms.Padding(2);
            this.txtDecelerationRamp.MaxLimit = 0D;
            this.txtDecelerationRamp.MaxLimitEnable = false;
            this.txtDecelerationRamp.MaxLimitIncluded = true;
            this.txtDecelerationRamp.MinLimit = 0D;
            this.txtDecelerationRamp.MinLimitEnable = true;
            this.txtDecelerationRamp.MinLimitIncluded = true;
            this.txtDecelerationRamp.Multiline = false;
            this.txtDecelerationRamp.Name = "txtDecelerationRamp";
            this.txtDecelerationRamp.Number = 0D;
            this.txtDecelerationRamp.NumberG = 0D;
            this.txtDecelerationRamp.NumberMl = 0D;
            this.txtDecelerationRamp.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDecelerationRamp.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDecelerationRamp.Size = new System.Drawing.Size(149, 21);
            this.txtDecelerationRamp.SW = 1D;
            this.txtDecelerationRamp.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDecelerationRamp.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDecelerationRamp.TabIndex = 86;
            this.txtDecelerationRamp.Text = "0,0";
            // 
            // lblPumpBoostTime
            // 
            this.lblPumpBoostTime.BackColor = System.Drawing.Color.Transparent;
            this.lblPumpBoostTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPumpBoostTime.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblPumpBoostTime.Location = new System.Drawing.Point(12, 184);
            this.lblPumpBoostTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPumpBoostTime.Name = "lblPumpBoostTime";
            this.lblPumpBoostTime.Size = new System.Drawing.Size(349, 18);
            this.lblPumpBoostTime.TabIndex = 95;
            this.lblPumpBoostTime.Text = "Pump Boost Time";
            this.lblPumpBoostTime.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtMaxSimultaneous
            // 
            this.txtMaxSimultaneous.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtMaxSimultaneous.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtMaxSimultaneous.FixedHeight = false;
            this.txtMaxSimultaneous.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMaxSimultaneous.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtMaxSimultaneous.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtMaxSimultaneous.Location = new System.Drawing.Point(111, 201);
            this.txtMaxSimultaneous.Margin = new System.Windows.Forms.Padding(2);
            this.txtMaxSimultaneous.MaxLimit = 10D;
            this.txtMaxSimultaneous.MaxLimitEnable = true;
            this.txtMaxSimultaneous.MaxLimitIncluded = true;
            this.txtMaxSimultaneous.MinLimit = 1D;
            this.txtMaxSimultaneous.MinLimitEnable = true;
            this.txtMaxSimultaneous.MinLimitIncluded = true;
            this.txtMaxSimultaneous.Multiline = false;
            this.txtMaxSimultaneous.Name = "txtMaxSimultaneous";
            this.txtMaxSimultaneous.Number = 1D;
            this.txtMaxSimultaneous.NumberG = 1D;
            this.txtMaxSimultaneous.NumberMl = 1D;
            this.txtMaxSimultaneous.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMaxSimultaneous.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtMaxSimultaneous.Size = new System.Drawing.Size(149, 21);
            this.txtMaxSimultaneous.SW = 1D;
            this.txtMaxSimultaneous.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMaxSimultaneous.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtMaxSimultaneous.TabIndex = 94;
            this.txtMaxSimultaneous.Text = "1,0";
            // 
            // txtDefaultBoostTime
            // 
            this.txtDefaultBoostTime.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtDefaultBoostTime.FixedHeight = false;
            this.txtDefaultBoostTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDefaultBoostTime.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDefaultBoostTime.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtDefaultBoostTime.Location = new System.Drawing.Point(110, 204);
            this.txtDefaultBoostTime.Margin = new System.Windows.Forms.Padding(2);
            this.txtDefaultBoostTime.MaxLimit = 0D;
            this.txtDefaultBoostTime.MaxLimitEnable = false;
            this.txtDefaultBoostTime.MaxLimitIncluded = true;
            this.txtDefaultBoostTime.MinLimit = 0D;
            this.txtDefaultBoostTime.MinLimitEnable = true;
            this.txtDefaultBoostTime.MinLimitIncluded = true;
            this.txtDefaultBoostTime.Multiline = false;
            this.txtDefaultBoostTime.Name = "txtDefaultBoostTime";
            this.txtDefaultBoostTime.Number = 0D;
            this.txtDefaultBoostTime.NumberG = 0D;
            this.txtDefaultBoostTime.NumberMl = 0D;
            this.txtDefaultBoostTime.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDefaultBoostTime.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDefaultBoostTime.Size = new System.Drawing.Size(149, 21);
            this.txtDefaultBoostTime.SW = 1D;
            this.txtDefaultBoostTime.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDefaultBoostTime.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtDefaultBoostTime.TabIndex = 88;
            this.txtDefaultBoostTime.Text = "0,0";
            // 
            // lblNofCanisters
            // 
            this.lblNofCanisters.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblNofCanisters.BackColor = System.Drawing.Color.Transparent;
            this.lblNofCanisters.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNofCanisters.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblNofCanisters.Location = new System.Drawing.Point(11, 16);
            this.lblNofCanisters.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNofCanisters.Name = "lblNofCanisters";
            this.lblNofCanisters.Size = new System.Drawing.Size(349, 18);
            this.lblNofCanisters.TabIndex = 115;
            this.lblNofCanisters.Text = "Canisters";
            this.lblNofCanisters.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtNumberOfCanisters
            // 
            this.txtNumberOfCanisters.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtNumberOfCanisters.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtNumberOfCanisters.FixedHeight = false;
            this.txtNumberOfCanisters.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtNumberOfCanisters.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtNumberOfCanisters.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtNumberOfCanisters.Location = new System.Drawing.Point(111, 37);
            this.txtNumberOfCanisters.Margin = new System.Windows.Forms.Padding(2);
            this.txtNumberOfCanisters.MaxLimit = 32D;
            this.txtNumberOfCanisters.MaxLimitEnable = true;
            this.txtNumberOfCanisters.MaxLimitIncluded = true;
            this.txtNumberOfCanisters.MinLimit = 0D;
            this.txtNumberOfCanisters.MinLimitEnable = true;
            this.txtNumberOfCanisters.MinLimitIncluded = true;
            this.txtNumberOfCanisters.Multiline = false;
            this.txtNumberOfCanisters.Name = "txtNumberOfCanisters";
            this.txtNumberOfCanisters.Number = 0D;
            this.txtNumberOfCanisters.NumberG = 0D;
            this.txtNumberOfCanisters.NumberMl = 0D;
            this.txtNumberOfCanisters.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtNumberOfCanisters.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtNumberOfCanisters.Size = new System.Drawing.Size(149, 21);
            this.txtNumberOfCanisters.SW = 1D;
            this.txtNumberOfCanisters.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtNumberOfCanisters.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtNumberOfCanisters.TabIndex = 116;
            this.txtNumberOfCanisters.Text = "0,0";
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSave.ImageIndex = 0;
            this.btnSave.ImageList = this.imageList1;
            this.btnSave.Location = new System.Drawing.Point(67, 439);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(161, 63);
            this.btnSave.TabIndex = 118;
            this.btnSave.Text = "Save";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "save.ico");
            this.imageList1.Images.SetKeyName(1, "undo.ico");
            this.imageList1.Images.SetKeyName(2, "Bilancia.ico");
            this.imageList1.Images.SetKeyName(3, "tools.ico");
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.Transparent;
            this.btnExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExit.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnExit.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnExit.ImageIndex = 1;
            this.btnExit.ImageList = this.imageList1;
            this.btnExit.Location = new System.Drawing.Point(232, 439);
            this.btnExit.Margin = new System.Windows.Forms.Padding(2);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(161, 63);
            this.btnExit.TabIndex = 117;
            this.btnExit.Text = "Exit";
            this.btnExit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnDedicatedPump
            // 
            this.btnDedicatedPump.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDedicatedPump.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnDedicatedPump.Location = new System.Drawing.Point(259, 204);
            this.btnDedicatedPump.Margin = new System.Windows.Forms.Padding(0);
            this.btnDedicatedPump.Name = "btnDedicatedPump";
            this.btnDedicatedPump.Size = new System.Drawing.Size(28, 21);
            this.btnDedicatedPump.TabIndex = 119;
            this.btnDedicatedPump.Text = "...";
            this.btnDedicatedPump.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnDedicatedPump.UseVisualStyleBackColor = true;
            this.btnDedicatedPump.Click += new System.EventHandler(this.btnDedicatedPump_Click);
            // 
            // tabSettings
            // 
            this.tabSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tabSettings.Controls.Add(this.tpGeneral);
            this.tabSettings.Controls.Add(this.tpPumps);
            this.tabSettings.Controls.Add(this.tpElevator);
            this.tabSettings.Controls.Add(this.tpScale);
            this.tabSettings.Location = new System.Drawing.Point(3, 3);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.SelectedIndex = 0;
            this.tabSettings.Size = new System.Drawing.Size(390, 435);
            this.tabSettings.TabIndex = 120;
            // 
            // tpGeneral
            // 
            this.tpGeneral.Controls.Add(this.grAgitation);
            this.tpGeneral.Controls.Add(this.grEquipment);
            this.tpGeneral.Location = new System.Drawing.Point(4, 22);
            this.tpGeneral.Name = "tpGeneral";
            this.tpGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tpGeneral.Size = new System.Drawing.Size(382, 409);
            this.tpGeneral.TabIndex = 0;
            this.tpGeneral.Text = "General";
            this.tpGeneral.UseVisualStyleBackColor = true;
            // 
            // grAgitation
            // 
            this.grAgitation.Controls.Add(this.label4);
            this.grAgitation.Controls.Add(this.unitRichTextBox2);
            this.grAgitation.Controls.Add(this.utAgTimeOn);
            this.grAgitation.Controls.Add(this.label3);
            this.grAgitation.Controls.Add(this.unitRichTextBox1);
            this.grAgitation.Controls.Add(this.utAgTimeOff);
            this.grAgitation.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grAgitation.ForeColor = System.Drawing.Color.DodgerBlue;
            this.grAgitation.Location = new System.Drawing.Point(6, 296);
            this.grAgitation.Name = "grAgitation";
            this.grAgitation.Size = new System.Drawing.Size(370, 107);
            this.grAgitation.TabIndex = 119;
            this.grAgitation.TabStop = false;
            this.grAgitation.Text = "Agitation";
            // 
            // unitRichTextBox2
            // 
            this.unitRichTextBox2.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.unitRichTextBox2.FixedHeight = false;
            this.unitRichTextBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox2.ForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox2.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.unitRichTextBox2.Location = new System.Drawing.Point(-242, -83);
            this.unitRichTextBox2.Margin = new System.Windows.Forms.Padding(2);
            this.unitRichTextBox2.MaxLimit = 0D;
            this.unitRichTextBox2.MaxLimitEnable = false;
            this.unitRichTextBox2.MaxLimitIncluded = true;
            this.unitRichTextBox2.MinLimit = 0D;
            this.unitRichTextBox2.MinLimitEnable = true;
            this.unitRichTextBox2.MinLimitIncluded = true;
            this.unitRichTextBox2.Multiline = false;
            this.unitRichTextBox2.Name = "unitRichTextBox2";
            this.unitRichTextBox2.Number = 0D;
            this.unitRichTextBox2.NumberG = 0D;
            this.unitRichTextBox2.NumberMl = 0D;
            this.unitRichTextBox2.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox2.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox2.Size = new System.Drawing.Size(112, 18);
            this.unitRichTextBox2.SW = 1D;
            this.unitRichTextBox2.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox2.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox2.TabIndex = 84;
            this.unitRichTextBox2.Text = "0,0";
            // 
            // unitRichTextBox1
            // 
            this.unitRichTextBox1.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.unitRichTextBox1.FixedHeight = false;
            this.unitRichTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox1.ForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox1.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.unitRichTextBox1.Location = new System.Drawing.Point(-212, -15);
            this.unitRichTextBox1.Margin = new System.Windows.Forms.Padding(2);
            this.unitRichTextBox1.MaxLimit = 0D;
            this.unitRichTextBox1.MaxLimitEnable = false;
            this.unitRichTextBox1.MaxLimitIncluded = true;
            this.unitRichTextBox1.MinLimit = 0D;
            this.unitRichTextBox1.MinLimitEnable = true;
            this.unitRichTextBox1.MinLimitIncluded = true;
            this.unitRichTextBox1.Multiline = false;
            this.unitRichTextBox1.Name = "unitRichTextBox1";
            this.unitRichTextBox1.Number = 0D;
            this.unitRichTextBox1.NumberG = 0D;
            this.unitRichTextBox1.NumberMl = 0D;
            this.unitRichTextBox1.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox1.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox1.Size = new System.Drawing.Size(112, 18);
            this.unitRichTextBox1.SW = 1D;
            this.unitRichTextBox1.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox1.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox1.TabIndex = 94;
            this.unitRichTextBox1.Text = "0,0";
            // 
            // grEquipment
            // 
            this.grEquipment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.grEquipment.Controls.Add(this.checkOpenCloseCapEveryDispense);
            this.grEquipment.Controls.Add(this.btnAdvancedCanisters);
            this.grEquipment.Controls.Add(this.cboFormulationSortingMode);
            this.grEquipment.Controls.Add(this.lblFormulationSortingMode);
            this.grEquipment.Controls.Add(this.lblNofCanisters);
            this.grEquipment.Controls.Add(this.txtCupTimeOut);
            this.grEquipment.Controls.Add(this.lblMaxSmultaneous);
            this.grEquipment.Controls.Add(this.lblCupTimeOut);
            this.grEquipment.Controls.Add(this.txtMaxSimultaneous);
            this.grEquipment.Controls.Add(this.checkCupSensor);
            this.grEquipment.Controls.Add(this.txtNumberOfCanisters);
            this.grEquipment.Controls.Add(this.checkCanSensor);
            this.grEquipment.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grEquipment.ForeColor = System.Drawing.Color.DodgerBlue;
            this.grEquipment.Location = new System.Drawing.Point(6, 6);
            this.grEquipment.Name = "grEquipment";
            this.grEquipment.Size = new System.Drawing.Size(370, 284);
            this.grEquipment.TabIndex = 117;
            this.grEquipment.TabStop = false;
            this.grEquipment.Text = "Equipment";
            // 
            // checkOpenCloseCapEveryDispense
            // 
            this.checkOpenCloseCapEveryDispense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkOpenCloseCapEveryDispense.AutoSize = true;
            this.checkOpenCloseCapEveryDispense.BackColor = System.Drawing.Color.Transparent;
            this.checkOpenCloseCapEveryDispense.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkOpenCloseCapEveryDispense.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkOpenCloseCapEveryDispense.Location = new System.Drawing.Point(125, 111);
            this.checkOpenCloseCapEveryDispense.Margin = new System.Windows.Forms.Padding(2);
            this.checkOpenCloseCapEveryDispense.Name = "checkOpenCloseCapEveryDispense";
            this.checkOpenCloseCapEveryDispense.Size = new System.Drawing.Size(213, 21);
            this.checkOpenCloseCapEveryDispense.TabIndex = 121;
            this.checkOpenCloseCapEveryDispense.Text = "OpenClose cap every can";
            this.checkOpenCloseCapEveryDispense.UseVisualStyleBackColor = false;
            // 
            // btnAdvancedCanisters
            // 
            this.btnAdvancedCanisters.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnAdvancedCanisters.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAdvancedCanisters.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnAdvancedCanisters.Location = new System.Drawing.Point(260, 37);
            this.btnAdvancedCanisters.Margin = new System.Windows.Forms.Padding(0);
            this.btnAdvancedCanisters.Name = "btnAdvancedCanisters";
            this.btnAdvancedCanisters.Size = new System.Drawing.Size(28, 22);
            this.btnAdvancedCanisters.TabIndex = 120;
            this.btnAdvancedCanisters.Text = "...";
            this.btnAdvancedCanisters.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnAdvancedCanisters.UseVisualStyleBackColor = true;
            this.btnAdvancedCanisters.Click += new System.EventHandler(this.btnAdvancedCanisters_Click);
            // 
            // cboFormulationSortingMode
            // 
            this.cboFormulationSortingMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cboFormulationSortingMode.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboFormulationSortingMode.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboFormulationSortingMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboFormulationSortingMode.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboFormulationSortingMode.FormattingEnabled = true;
            this.cboFormulationSortingMode.Location = new System.Drawing.Point(82, 252);
            this.cboFormulationSortingMode.Name = "cboFormulationSortingMode";
            this.cboFormulationSortingMode.Size = new System.Drawing.Size(207, 25);
            this.cboFormulationSortingMode.TabIndex = 118;
            // 
            // lblFormulationSortingMode
            // 
            this.lblFormulationSortingMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblFormulationSortingMode.BackColor = System.Drawing.Color.Transparent;
            this.lblFormulationSortingMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFormulationSortingMode.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblFormulationSortingMode.Location = new System.Drawing.Point(11, 231);
            this.lblFormulationSortingMode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblFormulationSortingMode.Name = "lblFormulationSortingMode";
            this.lblFormulationSortingMode.Size = new System.Drawing.Size(349, 18);
            this.lblFormulationSortingMode.TabIndex = 117;
            this.lblFormulationSortingMode.Text = "Formulation Sorting Mode";
            this.lblFormulationSortingMode.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tpPumps
            // 
            this.tpPumps.Controls.Add(this.groupBox1);
            this.tpPumps.Location = new System.Drawing.Point(4, 22);
            this.tpPumps.Name = "tpPumps";
            this.tpPumps.Padding = new System.Windows.Forms.Padding(3);
            this.tpPumps.Size = new System.Drawing.Size(382, 409);
            this.tpPumps.TabIndex = 1;
            this.tpPumps.Text = "Pumps";
            this.tpPumps.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnPurgeSettings);
            this.groupBox1.Controls.Add(this.btnDedicatedPump);
            this.groupBox1.Controls.Add(this.txtDecelerationRamp);
            this.groupBox1.Controls.Add(this.lblPumpBoostTime);
            this.groupBox1.Controls.Add(this.txtStartStopSpeedPerc);
            this.groupBox1.Controls.Add(this.lblStartStopSpeedPerc);
            this.groupBox1.Controls.Add(this.lblDecelerationRamp);
            this.groupBox1.Controls.Add(this.txtDefaultBoostTime);
            this.groupBox1.Controls.Add(this.lblAcceleretionRamp);
            this.groupBox1.Controls.Add(this.txtAcceleretionRamp);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(370, 397);
            this.groupBox1.TabIndex = 120;
            this.groupBox1.TabStop = false;
            // 
            // btnPurgeSettings
            // 
            this.btnPurgeSettings.BackColor = System.Drawing.Color.Transparent;
            this.btnPurgeSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnPurgeSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPurgeSettings.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnPurgeSettings.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnPurgeSettings.ImageIndex = 3;
            this.btnPurgeSettings.ImageList = this.imageList1;
            this.btnPurgeSettings.Location = new System.Drawing.Point(105, 256);
            this.btnPurgeSettings.Margin = new System.Windows.Forms.Padding(2);
            this.btnPurgeSettings.Name = "btnPurgeSettings";
            this.btnPurgeSettings.Size = new System.Drawing.Size(161, 63);
            this.btnPurgeSettings.TabIndex = 120;
            this.btnPurgeSettings.Text = "Purge settings";
            this.btnPurgeSettings.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnPurgeSettings.UseVisualStyleBackColor = false;
            this.btnPurgeSettings.Click += new System.EventHandler(this.btnPurgeSettings_Click);
            // 
            // tpElevator
            // 
            this.tpElevator.Controls.Add(this.grElevator);
            this.tpElevator.Location = new System.Drawing.Point(4, 22);
            this.tpElevator.Name = "tpElevator";
            this.tpElevator.Padding = new System.Windows.Forms.Padding(3);
            this.tpElevator.Size = new System.Drawing.Size(382, 409);
            this.tpElevator.TabIndex = 2;
            this.tpElevator.Text = "Elevator";
            this.tpElevator.UseVisualStyleBackColor = true;
            // 
            // grElevator
            // 
            this.grElevator.Controls.Add(this.checkElevatorEncoder);
            this.grElevator.Controls.Add(this.cboElevatorMovementMode);
            this.grElevator.Controls.Add(this.label12);
            this.grElevator.Controls.Add(this.checkElevatorEnabled);
            this.grElevator.Controls.Add(this.label15);
            this.grElevator.Controls.Add(this.txtElevatorTimeOut);
            this.grElevator.Controls.Add(this.txtElevatorCanSensorDealy);
            this.grElevator.Controls.Add(this.label14);
            this.grElevator.Controls.Add(this.grElevatorEncoder);
            this.grElevator.Location = new System.Drawing.Point(6, 6);
            this.grElevator.Name = "grElevator";
            this.grElevator.Size = new System.Drawing.Size(370, 397);
            this.grElevator.TabIndex = 119;
            this.grElevator.TabStop = false;
            // 
            // checkElevatorEncoder
            // 
            this.checkElevatorEncoder.AutoSize = true;
            this.checkElevatorEncoder.BackColor = System.Drawing.Color.Transparent;
            this.checkElevatorEncoder.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkElevatorEncoder.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkElevatorEncoder.Location = new System.Drawing.Point(111, 202);
            this.checkElevatorEncoder.Margin = new System.Windows.Forms.Padding(2);
            this.checkElevatorEncoder.Name = "checkElevatorEncoder";
            this.checkElevatorEncoder.Size = new System.Drawing.Size(142, 21);
            this.checkElevatorEncoder.TabIndex = 121;
            this.checkElevatorEncoder.Text = "Encoder Enable";
            this.checkElevatorEncoder.UseVisualStyleBackColor = false;
            this.checkElevatorEncoder.CheckedChanged += new System.EventHandler(this.checkElevatorEncoder_CheckedChanged);
            // 
            // cboElevatorMovementMode
            // 
            this.cboElevatorMovementMode.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboElevatorMovementMode.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboElevatorMovementMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboElevatorMovementMode.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboElevatorMovementMode.FormattingEnabled = true;
            this.cboElevatorMovementMode.Location = new System.Drawing.Point(83, 171);
            this.cboElevatorMovementMode.Name = "cboElevatorMovementMode";
            this.cboElevatorMovementMode.Size = new System.Drawing.Size(207, 25);
            this.cboElevatorMovementMode.TabIndex = 120;
            // 
            // label12
            // 
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label12.Location = new System.Drawing.Point(11, 150);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(349, 18);
            this.label12.TabIndex = 119;
            this.label12.Text = "Down movement mode";
            this.label12.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // checkElevatorEnabled
            // 
            this.checkElevatorEnabled.AutoSize = true;
            this.checkElevatorEnabled.BackColor = System.Drawing.Color.Transparent;
            this.checkElevatorEnabled.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkElevatorEnabled.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkElevatorEnabled.Location = new System.Drawing.Point(111, 27);
            this.checkElevatorEnabled.Margin = new System.Windows.Forms.Padding(2);
            this.checkElevatorEnabled.Name = "checkElevatorEnabled";
            this.checkElevatorEnabled.Size = new System.Drawing.Size(239, 21);
            this.checkElevatorEnabled.TabIndex = 93;
            this.checkElevatorEnabled.Text = "Automatic movement enabled";
            this.checkElevatorEnabled.UseVisualStyleBackColor = false;
            // 
            // label15
            // 
            this.label15.BackColor = System.Drawing.Color.Transparent;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label15.Location = new System.Drawing.Point(20, 51);
            this.label15.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(331, 19);
            this.label15.TabIndex = 91;
            this.label15.Text = "Time Out";
            this.label15.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // txtElevatorTimeOut
            // 
            this.txtElevatorTimeOut.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtElevatorTimeOut.FixedHeight = false;
            this.txtElevatorTimeOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorTimeOut.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorTimeOut.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtElevatorTimeOut.Location = new System.Drawing.Point(111, 72);
            this.txtElevatorTimeOut.Margin = new System.Windows.Forms.Padding(2);
            this.txtElevatorTimeOut.MaxLimit = 0D;
            this.txtElevatorTimeOut.MaxLimitEnable = false;
            this.txtElevatorTimeOut.MaxLimitIncluded = true;
            this.txtElevatorTimeOut.MinLimit = 0D;
            this.txtElevatorTimeOut.MinLimitEnable = true;
            this.txtElevatorTimeOut.MinLimitIncluded = true;
            this.txtElevatorTimeOut.Multiline = false;
            this.txtElevatorTimeOut.Name = "txtElevatorTimeOut";
            this.txtElevatorTimeOut.Number = 0D;
            this.txtElevatorTimeOut.NumberG = 0D;
            this.txtElevatorTimeOut.NumberMl = 0D;
            this.txtElevatorTimeOut.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorTimeOut.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorTimeOut.Size = new System.Drawing.Size(149, 21);
            this.txtElevatorTimeOut.SW = 1D;
            this.txtElevatorTimeOut.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorTimeOut.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorTimeOut.TabIndex = 92;
            this.txtElevatorTimeOut.Text = "0,0";
            // 
            // txtElevatorCanSensorDealy
            // 
            this.txtElevatorCanSensorDealy.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtElevatorCanSensorDealy.FixedHeight = false;
            this.txtElevatorCanSensorDealy.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorCanSensorDealy.ForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorCanSensorDealy.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.txtElevatorCanSensorDealy.Location = new System.Drawing.Point(111, 124);
            this.txtElevatorCanSensorDealy.Margin = new System.Windows.Forms.Padding(2);
            this.txtElevatorCanSensorDealy.MaxLimit = 0D;
            this.txtElevatorCanSensorDealy.MaxLimitEnable = false;
            this.txtElevatorCanSensorDealy.MaxLimitIncluded = true;
            this.txtElevatorCanSensorDealy.MinLimit = 0D;
            this.txtElevatorCanSensorDealy.MinLimitEnable = true;
            this.txtElevatorCanSensorDealy.MinLimitIncluded = true;
            this.txtElevatorCanSensorDealy.Multiline = false;
            this.txtElevatorCanSensorDealy.Name = "txtElevatorCanSensorDealy";
            this.txtElevatorCanSensorDealy.Number = 0D;
            this.txtElevatorCanSensorDealy.NumberG = 0D;
            this.txtElevatorCanSensorDealy.NumberMl = 0D;
            this.txtElevatorCanSensorDealy.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorCanSensorDealy.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorCanSensorDealy.Size = new System.Drawing.Size(149, 21);
            this.txtElevatorCanSensorDealy.SW = 1D;
            this.txtElevatorCanSensorDealy.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtElevatorCanSensorDealy.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.txtElevatorCanSensorDealy.TabIndex = 90;
            this.txtElevatorCanSensorDealy.Text = "0,0";
            // 
            // label14
            // 
            this.label14.BackColor = System.Drawing.Color.Transparent;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label14.Location = new System.Drawing.Point(20, 98);
            this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(331, 19);
            this.label14.TabIndex = 89;
            this.label14.Text = "Delay after can sensor";
            this.label14.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // grElevatorEncoder
            // 
            this.grElevatorEncoder.Controls.Add(this.label23);
            this.grElevatorEncoder.Controls.Add(this.utElevatorEncoderFactor);
            this.grElevatorEncoder.Controls.Add(this.label22);
            this.grElevatorEncoder.Controls.Add(this.utElevatorEncoderMaxHeight);
            this.grElevatorEncoder.Controls.Add(this.label20);
            this.grElevatorEncoder.Controls.Add(this.unitRichTextBox3);
            this.grElevatorEncoder.Controls.Add(this.utElevatorEncoderDelayAfterCanSensor);
            this.grElevatorEncoder.Controls.Add(this.label21);
            this.grElevatorEncoder.Controls.Add(this.unitRichTextBox5);
            this.grElevatorEncoder.Controls.Add(this.utElevatorEncoderTimeOut);
            this.grElevatorEncoder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grElevatorEncoder.ForeColor = System.Drawing.Color.DodgerBlue;
            this.grElevatorEncoder.Location = new System.Drawing.Point(3, 216);
            this.grElevatorEncoder.Name = "grElevatorEncoder";
            this.grElevatorEncoder.Size = new System.Drawing.Size(361, 176);
            this.grElevatorEncoder.TabIndex = 122;
            this.grElevatorEncoder.TabStop = false;
            // 
            // label23
            // 
            this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label23.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label23.Location = new System.Drawing.Point(13, 129);
            this.label23.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(349, 18);
            this.label23.TabIndex = 110;
            this.label23.Text = "Factor";
            this.label23.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // utElevatorEncoderFactor
            // 
            this.utElevatorEncoderFactor.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utElevatorEncoderFactor.FixedHeight = false;
            this.utElevatorEncoderFactor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderFactor.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderFactor.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utElevatorEncoderFactor.Location = new System.Drawing.Point(112, 149);
            this.utElevatorEncoderFactor.Margin = new System.Windows.Forms.Padding(2);
            this.utElevatorEncoderFactor.MaxLimit = 0D;
            this.utElevatorEncoderFactor.MaxLimitEnable = false;
            this.utElevatorEncoderFactor.MaxLimitIncluded = true;
            this.utElevatorEncoderFactor.MinLimit = 0D;
            this.utElevatorEncoderFactor.MinLimitEnable = true;
            this.utElevatorEncoderFactor.MinLimitIncluded = true;
            this.utElevatorEncoderFactor.Multiline = false;
            this.utElevatorEncoderFactor.Name = "utElevatorEncoderFactor";
            this.utElevatorEncoderFactor.Number = 0D;
            this.utElevatorEncoderFactor.NumberG = 0D;
            this.utElevatorEncoderFactor.NumberMl = 0D;
            this.utElevatorEncoderFactor.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderFactor.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderFactor.Size = new System.Drawing.Size(149, 21);
            this.utElevatorEncoderFactor.SW = 1D;
            this.utElevatorEncoderFactor.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderFactor.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderFactor.TabIndex = 111;
            this.utElevatorEncoderFactor.Text = "0,0";
            // 
            // label22
            // 
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label22.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label22.Location = new System.Drawing.Point(10, 88);
            this.label22.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(349, 18);
            this.label22.TabIndex = 108;
            this.label22.Text = "Max Height";
            this.label22.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // utElevatorEncoderMaxHeight
            // 
            this.utElevatorEncoderMaxHeight.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utElevatorEncoderMaxHeight.FixedHeight = false;
            this.utElevatorEncoderMaxHeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderMaxHeight.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderMaxHeight.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utElevatorEncoderMaxHeight.Location = new System.Drawing.Point(110, 108);
            this.utElevatorEncoderMaxHeight.Margin = new System.Windows.Forms.Padding(2);
            this.utElevatorEncoderMaxHeight.MaxLimit = 0D;
            this.utElevatorEncoderMaxHeight.MaxLimitEnable = false;
            this.utElevatorEncoderMaxHeight.MaxLimitIncluded = true;
            this.utElevatorEncoderMaxHeight.MinLimit = 0D;
            this.utElevatorEncoderMaxHeight.MinLimitEnable = true;
            this.utElevatorEncoderMaxHeight.MinLimitIncluded = true;
            this.utElevatorEncoderMaxHeight.Multiline = false;
            this.utElevatorEncoderMaxHeight.Name = "utElevatorEncoderMaxHeight";
            this.utElevatorEncoderMaxHeight.Number = 0D;
            this.utElevatorEncoderMaxHeight.NumberG = 0D;
            this.utElevatorEncoderMaxHeight.NumberMl = 0D;
            this.utElevatorEncoderMaxHeight.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderMaxHeight.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderMaxHeight.Size = new System.Drawing.Size(149, 21);
            this.utElevatorEncoderMaxHeight.SW = 1D;
            this.utElevatorEncoderMaxHeight.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderMaxHeight.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderMaxHeight.TabIndex = 109;
            this.utElevatorEncoderMaxHeight.Text = "0,0";
            // 
            // label20
            // 
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label20.Location = new System.Drawing.Point(10, 7);
            this.label20.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(349, 18);
            this.label20.TabIndex = 104;
            this.label20.Text = "Delay after can sensor";
            this.label20.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // unitRichTextBox3
            // 
            this.unitRichTextBox3.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.unitRichTextBox3.FixedHeight = false;
            this.unitRichTextBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox3.ForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox3.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.unitRichTextBox3.Location = new System.Drawing.Point(-242, -83);
            this.unitRichTextBox3.Margin = new System.Windows.Forms.Padding(2);
            this.unitRichTextBox3.MaxLimit = 0D;
            this.unitRichTextBox3.MaxLimitEnable = false;
            this.unitRichTextBox3.MaxLimitIncluded = true;
            this.unitRichTextBox3.MinLimit = 0D;
            this.unitRichTextBox3.MinLimitEnable = true;
            this.unitRichTextBox3.MinLimitIncluded = true;
            this.unitRichTextBox3.Multiline = false;
            this.unitRichTextBox3.Name = "unitRichTextBox3";
            this.unitRichTextBox3.Number = 0D;
            this.unitRichTextBox3.NumberG = 0D;
            this.unitRichTextBox3.NumberMl = 0D;
            this.unitRichTextBox3.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox3.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox3.Size = new System.Drawing.Size(112, 18);
            this.unitRichTextBox3.SW = 1D;
            this.unitRichTextBox3.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox3.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox3.TabIndex = 84;
            this.unitRichTextBox3.Text = "0,0";
            // 
            // utElevatorEncoderDelayAfterCanSensor
            // 
            this.utElevatorEncoderDelayAfterCanSensor.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utElevatorEncoderDelayAfterCanSensor.FixedHeight = false;
            this.utElevatorEncoderDelayAfterCanSensor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderDelayAfterCanSensor.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderDelayAfterCanSensor.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utElevatorEncoderDelayAfterCanSensor.Location = new System.Drawing.Point(110, 27);
            this.utElevatorEncoderDelayAfterCanSensor.Margin = new System.Windows.Forms.Padding(2);
            this.utElevatorEncoderDelayAfterCanSensor.MaxLimit = 0D;
            this.utElevatorEncoderDelayAfterCanSensor.MaxLimitEnable = false;
            this.utElevatorEncoderDelayAfterCanSensor.MaxLimitIncluded = true;
            this.utElevatorEncoderDelayAfterCanSensor.MinLimit = 0D;
            this.utElevatorEncoderDelayAfterCanSensor.MinLimitEnable = true;
            this.utElevatorEncoderDelayAfterCanSensor.MinLimitIncluded = true;
            this.utElevatorEncoderDelayAfterCanSensor.Multiline = false;
            this.utElevatorEncoderDelayAfterCanSensor.Name = "utElevatorEncoderDelayAfterCanSensor";
            this.utElevatorEncoderDelayAfterCanSensor.Number = 0D;
            this.utElevatorEncoderDelayAfterCanSensor.NumberG = 0D;
            this.utElevatorEncoderDelayAfterCanSensor.NumberMl = 0D;
            this.utElevatorEncoderDelayAfterCanSensor.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderDelayAfterCanSensor.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderDelayAfterCanSensor.Size = new System.Drawing.Size(149, 21);
            this.utElevatorEncoderDelayAfterCanSensor.SW = 1D;
            this.utElevatorEncoderDelayAfterCanSensor.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderDelayAfterCanSensor.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderDelayAfterCanSensor.TabIndex = 105;
            this.utElevatorEncoderDelayAfterCanSensor.Text = "0,0";
            // 
            // label21
            // 
            this.label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label21.Location = new System.Drawing.Point(10, 47);
            this.label21.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(349, 18);
            this.label21.TabIndex = 106;
            this.label21.Text = "Time Out";
            this.label21.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // unitRichTextBox5
            // 
            this.unitRichTextBox5.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.unitRichTextBox5.FixedHeight = false;
            this.unitRichTextBox5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox5.ForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox5.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.unitRichTextBox5.Location = new System.Drawing.Point(-212, -15);
            this.unitRichTextBox5.Margin = new System.Windows.Forms.Padding(2);
            this.unitRichTextBox5.MaxLimit = 0D;
            this.unitRichTextBox5.MaxLimitEnable = false;
            this.unitRichTextBox5.MaxLimitIncluded = true;
            this.unitRichTextBox5.MinLimit = 0D;
            this.unitRichTextBox5.MinLimitEnable = true;
            this.unitRichTextBox5.MinLimitIncluded = true;
            this.unitRichTextBox5.Multiline = false;
            this.unitRichTextBox5.Name = "unitRichTextBox5";
            this.unitRichTextBox5.Number = 0D;
            this.unitRichTextBox5.NumberG = 0D;
            this.unitRichTextBox5.NumberMl = 0D;
            this.unitRichTextBox5.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox5.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox5.Size = new System.Drawing.Size(112, 18);
            this.unitRichTextBox5.SW = 1D;
            this.unitRichTextBox5.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitRichTextBox5.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.unitRichTextBox5.TabIndex = 94;
            this.unitRichTextBox5.Text = "0,0";
            // 
            // utElevatorEncoderTimeOut
            // 
            this.utElevatorEncoderTimeOut.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utElevatorEncoderTimeOut.FixedHeight = false;
            this.utElevatorEncoderTimeOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderTimeOut.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderTimeOut.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utElevatorEncoderTimeOut.Location = new System.Drawing.Point(110, 67);
            this.utElevatorEncoderTimeOut.Margin = new System.Windows.Forms.Padding(2);
            this.utElevatorEncoderTimeOut.MaxLimit = 0D;
            this.utElevatorEncoderTimeOut.MaxLimitEnable = false;
            this.utElevatorEncoderTimeOut.MaxLimitIncluded = true;
            this.utElevatorEncoderTimeOut.MinLimit = 0D;
            this.utElevatorEncoderTimeOut.MinLimitEnable = true;
            this.utElevatorEncoderTimeOut.MinLimitIncluded = true;
            this.utElevatorEncoderTimeOut.Multiline = false;
            this.utElevatorEncoderTimeOut.Name = "utElevatorEncoderTimeOut";
            this.utElevatorEncoderTimeOut.Number = 0D;
            this.utElevatorEncoderTimeOut.NumberG = 0D;
            this.utElevatorEncoderTimeOut.NumberMl = 0D;
            this.utElevatorEncoderTimeOut.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderTimeOut.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderTimeOut.Size = new System.Drawing.Size(149, 21);
            this.utElevatorEncoderTimeOut.SW = 1D;
            this.utElevatorEncoderTimeOut.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utElevatorEncoderTimeOut.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utElevatorEncoderTimeOut.TabIndex = 107;
            this.utElevatorEncoderTimeOut.Text = "0,0";
            // 
            // tpScale
            // 
            this.tpScale.Controls.Add(this.grScale);
            this.tpScale.Location = new System.Drawing.Point(4, 22);
            this.tpScale.Name = "tpScale";
            this.tpScale.Padding = new System.Windows.Forms.Padding(3);
            this.tpScale.Size = new System.Drawing.Size(382, 409);
            this.tpScale.TabIndex = 3;
            this.tpScale.Text = "Scale";
            this.tpScale.UseVisualStyleBackColor = true;
            // 
            // grScale
            // 
            this.grScale.Controls.Add(this.grScaleSettings);
            this.grScale.Controls.Add(this.cboScale);
            this.grScale.Controls.Add(this.cboDispensingTypeOrder);
            this.grScale.Controls.Add(this.cboDispensingType);
            this.grScale.Controls.Add(this.label19);
            this.grScale.Controls.Add(this.lblScaleSelection);
            this.grScale.Controls.Add(this.label2);
            this.grScale.Location = new System.Drawing.Point(6, 6);
            this.grScale.Name = "grScale";
            this.grScale.Size = new System.Drawing.Size(370, 397);
            this.grScale.TabIndex = 121;
            this.grScale.TabStop = false;
            // 
            // grScaleSettings
            // 
            this.grScaleSettings.Controls.Add(this.cboCombinedMode);
            this.grScaleSettings.Controls.Add(this.checkUseRealTimeGravimetric);
            this.grScaleSettings.Controls.Add(this.label13);
            this.grScaleSettings.Controls.Add(this.utScaleDigits);
            this.grScaleSettings.Controls.Add(this.checkScaleAutodetectDigits);
            this.grScaleSettings.Controls.Add(this.utScaleSteadyTolerance);
            this.grScaleSettings.Controls.Add(this.utScaleTareTolerance);
            this.grScaleSettings.Controls.Add(this.label16);
            this.grScaleSettings.Controls.Add(this.label17);
            this.grScaleSettings.Controls.Add(this.label18);
            this.grScaleSettings.Controls.Add(this.cboScaleHandshake);
            this.grScaleSettings.Controls.Add(this.label11);
            this.grScaleSettings.Controls.Add(this.cboScaleStopBits);
            this.grScaleSettings.Controls.Add(this.label10);
            this.grScaleSettings.Controls.Add(this.cboScaleDataBits);
            this.grScaleSettings.Controls.Add(this.label9);
            this.grScaleSettings.Controls.Add(this.cboScaleParity);
            this.grScaleSettings.Controls.Add(this.label8);
            this.grScaleSettings.Controls.Add(this.cboScaleBaudRate);
            this.grScaleSettings.Controls.Add(this.label7);
            this.grScaleSettings.Controls.Add(this.cboScalePort);
            this.grScaleSettings.Controls.Add(this.label6);
            this.grScaleSettings.Controls.Add(this.btnTestScale);
            this.grScaleSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grScaleSettings.ForeColor = System.Drawing.Color.DodgerBlue;
            this.grScaleSettings.Location = new System.Drawing.Point(6, 117);
            this.grScaleSettings.Name = "grScaleSettings";
            this.grScaleSettings.Size = new System.Drawing.Size(358, 274);
            this.grScaleSettings.TabIndex = 122;
            this.grScaleSettings.TabStop = false;
            this.grScaleSettings.Text = "Settings";
            // 
            // cboCombinedMode
            // 
            this.cboCombinedMode.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboCombinedMode.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboCombinedMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboCombinedMode.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboCombinedMode.FormattingEnabled = true;
            this.cboCombinedMode.Location = new System.Drawing.Point(13, 211);
            this.cboCombinedMode.Name = "cboCombinedMode";
            this.cboCombinedMode.Size = new System.Drawing.Size(174, 25);
            this.cboCombinedMode.TabIndex = 143;
            // 
            // checkUseRealTimeGravimetric
            // 
            this.checkUseRealTimeGravimetric.BackColor = System.Drawing.Color.Transparent;
            this.checkUseRealTimeGravimetric.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkUseRealTimeGravimetric.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkUseRealTimeGravimetric.Location = new System.Drawing.Point(13, 234);
            this.checkUseRealTimeGravimetric.Margin = new System.Windows.Forms.Padding(2);
            this.checkUseRealTimeGravimetric.Name = "checkUseRealTimeGravimetric";
            this.checkUseRealTimeGravimetric.Size = new System.Drawing.Size(174, 39);
            this.checkUseRealTimeGravimetric.TabIndex = 144;
            this.checkUseRealTimeGravimetric.Text = "Use real time gravimetric";
            this.checkUseRealTimeGravimetric.UseVisualStyleBackColor = false;
            // 
            // label13
            // 
            this.label13.BackColor = System.Drawing.Color.Transparent;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label13.Location = new System.Drawing.Point(10, 190);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(177, 18);
            this.label13.TabIndex = 142;
            this.label13.Text = "Combined mode";
            this.label13.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // utScaleDigits
            // 
            this.utScaleDigits.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utScaleDigits.FixedHeight = false;
            this.utScaleDigits.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleDigits.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleDigits.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utScaleDigits.Location = new System.Drawing.Point(204, 141);
            this.utScaleDigits.Margin = new System.Windows.Forms.Padding(2);
            this.utScaleDigits.MaxLimit = 0D;
            this.utScaleDigits.MaxLimitEnable = false;
            this.utScaleDigits.MaxLimitIncluded = true;
            this.utScaleDigits.MinLimit = 0D;
            this.utScaleDigits.MinLimitEnable = true;
            this.utScaleDigits.MinLimitIncluded = true;
            this.utScaleDigits.Multiline = false;
            this.utScaleDigits.Name = "utScaleDigits";
            this.utScaleDigits.Number = 0D;
            this.utScaleDigits.NumberG = 0D;
            this.utScaleDigits.NumberMl = 0D;
            this.utScaleDigits.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleDigits.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleDigits.Size = new System.Drawing.Size(133, 25);
            this.utScaleDigits.SW = 1D;
            this.utScaleDigits.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleDigits.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleDigits.TabIndex = 140;
            this.utScaleDigits.Text = "0,0";
            // 
            // checkScaleAutodetectDigits
            // 
            this.checkScaleAutodetectDigits.AutoSize = true;
            this.checkScaleAutodetectDigits.BackColor = System.Drawing.Color.Transparent;
            this.checkScaleAutodetectDigits.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkScaleAutodetectDigits.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkScaleAutodetectDigits.Location = new System.Drawing.Point(204, 164);
            this.checkScaleAutodetectDigits.Margin = new System.Windows.Forms.Padding(2);
            this.checkScaleAutodetectDigits.Name = "checkScaleAutodetectDigits";
            this.checkScaleAutodetectDigits.Size = new System.Drawing.Size(105, 21);
            this.checkScaleAutodetectDigits.TabIndex = 141;
            this.checkScaleAutodetectDigits.Text = "Autodetect";
            this.checkScaleAutodetectDigits.UseVisualStyleBackColor = false;
            this.checkScaleAutodetectDigits.CheckedChanged += new System.EventHandler(this.checkScaleAutodetectDigits_CheckedChanged);
            // 
            // utScaleSteadyTolerance
            // 
            this.utScaleSteadyTolerance.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utScaleSteadyTolerance.FixedHeight = false;
            this.utScaleSteadyTolerance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleSteadyTolerance.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleSteadyTolerance.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utScaleSteadyTolerance.Location = new System.Drawing.Point(204, 92);
            this.utScaleSteadyTolerance.Margin = new System.Windows.Forms.Padding(2);
            this.utScaleSteadyTolerance.MaxLimit = 0D;
            this.utScaleSteadyTolerance.MaxLimitEnable = false;
            this.utScaleSteadyTolerance.MaxLimitIncluded = true;
            this.utScaleSteadyTolerance.MinLimit = 0D;
            this.utScaleSteadyTolerance.MinLimitEnable = true;
            this.utScaleSteadyTolerance.MinLimitIncluded = true;
            this.utScaleSteadyTolerance.Multiline = false;
            this.utScaleSteadyTolerance.Name = "utScaleSteadyTolerance";
            this.utScaleSteadyTolerance.Number = 0D;
            this.utScaleSteadyTolerance.NumberG = 0D;
            this.utScaleSteadyTolerance.NumberMl = 0D;
            this.utScaleSteadyTolerance.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleSteadyTolerance.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleSteadyTolerance.Size = new System.Drawing.Size(133, 25);
            this.utScaleSteadyTolerance.SW = 1D;
            this.utScaleSteadyTolerance.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleSteadyTolerance.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleSteadyTolerance.TabIndex = 139;
            this.utScaleSteadyTolerance.Text = "0,0";
            // 
            // utScaleTareTolerance
            // 
            this.utScaleTareTolerance.Aligment = System.Windows.Forms.HorizontalAlignment.Center;
            this.utScaleTareTolerance.FixedHeight = false;
            this.utScaleTareTolerance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleTareTolerance.ForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleTareTolerance.LimitType = HERO_UnitText.E_UnitLimitType.None;
            this.utScaleTareTolerance.Location = new System.Drawing.Point(204, 41);
            this.utScaleTareTolerance.Margin = new System.Windows.Forms.Padding(2);
            this.utScaleTareTolerance.MaxLimit = 0D;
            this.utScaleTareTolerance.MaxLimitEnable = false;
            this.utScaleTareTolerance.MaxLimitIncluded = true;
            this.utScaleTareTolerance.MinLimit = 0D;
            this.utScaleTareTolerance.MinLimitEnable = true;
            this.utScaleTareTolerance.MinLimitIncluded = true;
            this.utScaleTareTolerance.Multiline = false;
            this.utScaleTareTolerance.Name = "utScaleTareTolerance";
            this.utScaleTareTolerance.Number = 0D;
            this.utScaleTareTolerance.NumberG = 0D;
            this.utScaleTareTolerance.NumberMl = 0D;
            this.utScaleTareTolerance.NumbersFont = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleTareTolerance.NumbersForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleTareTolerance.Size = new System.Drawing.Size(133, 25);
            this.utScaleTareTolerance.SW = 1D;
            this.utScaleTareTolerance.SymbolsFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.utScaleTareTolerance.SymbolsForeColor = System.Drawing.Color.DodgerBlue;
            this.utScaleTareTolerance.TabIndex = 138;
            this.utScaleTareTolerance.Text = "0,0";
            // 
            // label16
            // 
            this.label16.BackColor = System.Drawing.Color.Transparent;
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label16.Location = new System.Drawing.Point(192, 118);
            this.label16.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(161, 25);
            this.label16.TabIndex = 135;
            this.label16.Text = "Digits";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.Color.Transparent;
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label17.Location = new System.Drawing.Point(192, 68);
            this.label17.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(161, 25);
            this.label17.TabIndex = 134;
            this.label17.Text = "Steady tolerance";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label18
            // 
            this.label18.BackColor = System.Drawing.Color.Transparent;
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label18.Location = new System.Drawing.Point(192, 17);
            this.label18.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(161, 25);
            this.label18.TabIndex = 133;
            this.label18.Text = "Tare tolerance";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cboScaleHandshake
            // 
            this.cboScaleHandshake.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScaleHandshake.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScaleHandshake.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScaleHandshake.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScaleHandshake.FormattingEnabled = true;
            this.cboScaleHandshake.Location = new System.Drawing.Point(109, 162);
            this.cboScaleHandshake.Name = "cboScaleHandshake";
            this.cboScaleHandshake.Size = new System.Drawing.Size(78, 25);
            this.cboScaleHandshake.TabIndex = 132;
            // 
            // label11
            // 
            this.label11.BackColor = System.Drawing.Color.Transparent;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label11.Location = new System.Drawing.Point(5, 160);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(99, 25);
            this.label11.TabIndex = 131;
            this.label11.Text = "Handshake";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboScaleStopBits
            // 
            this.cboScaleStopBits.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScaleStopBits.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScaleStopBits.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScaleStopBits.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScaleStopBits.FormattingEnabled = true;
            this.cboScaleStopBits.Location = new System.Drawing.Point(109, 133);
            this.cboScaleStopBits.Name = "cboScaleStopBits";
            this.cboScaleStopBits.Size = new System.Drawing.Size(78, 25);
            this.cboScaleStopBits.TabIndex = 130;
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label10.Location = new System.Drawing.Point(5, 131);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(99, 25);
            this.label10.TabIndex = 129;
            this.label10.Text = "Stop bits";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboScaleDataBits
            // 
            this.cboScaleDataBits.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScaleDataBits.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScaleDataBits.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScaleDataBits.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScaleDataBits.FormattingEnabled = true;
            this.cboScaleDataBits.Location = new System.Drawing.Point(109, 105);
            this.cboScaleDataBits.Name = "cboScaleDataBits";
            this.cboScaleDataBits.Size = new System.Drawing.Size(78, 25);
            this.cboScaleDataBits.TabIndex = 128;
            // 
            // label9
            // 
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label9.Location = new System.Drawing.Point(5, 103);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(99, 25);
            this.label9.TabIndex = 127;
            this.label9.Text = "Data bits";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboScaleParity
            // 
            this.cboScaleParity.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScaleParity.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScaleParity.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScaleParity.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScaleParity.FormattingEnabled = true;
            this.cboScaleParity.Location = new System.Drawing.Point(109, 76);
            this.cboScaleParity.Name = "cboScaleParity";
            this.cboScaleParity.Size = new System.Drawing.Size(78, 25);
            this.cboScaleParity.TabIndex = 126;
            // 
            // label8
            // 
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label8.Location = new System.Drawing.Point(5, 74);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(99, 25);
            this.label8.TabIndex = 125;
            this.label8.Text = "Parity";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboScaleBaudRate
            // 
            this.cboScaleBaudRate.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScaleBaudRate.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScaleBaudRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScaleBaudRate.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScaleBaudRate.FormattingEnabled = true;
            this.cboScaleBaudRate.Location = new System.Drawing.Point(109, 48);
            this.cboScaleBaudRate.Name = "cboScaleBaudRate";
            this.cboScaleBaudRate.Size = new System.Drawing.Size(78, 25);
            this.cboScaleBaudRate.TabIndex = 124;
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label7.Location = new System.Drawing.Point(5, 46);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(99, 25);
            this.label7.TabIndex = 123;
            this.label7.Text = "Baud rate";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboScalePort
            // 
            this.cboScalePort.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScalePort.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScalePort.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScalePort.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScalePort.FormattingEnabled = true;
            this.cboScalePort.Location = new System.Drawing.Point(109, 21);
            this.cboScalePort.Name = "cboScalePort";
            this.cboScalePort.Size = new System.Drawing.Size(78, 25);
            this.cboScalePort.TabIndex = 122;
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label6.Location = new System.Drawing.Point(5, 19);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(99, 25);
            this.label6.TabIndex = 121;
            this.label6.Text = "Port";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnTestScale
            // 
            this.btnTestScale.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnTestScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTestScale.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnTestScale.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnTestScale.ImageIndex = 2;
            this.btnTestScale.ImageList = this.imageList1;
            this.btnTestScale.Location = new System.Drawing.Point(192, 203);
            this.btnTestScale.Margin = new System.Windows.Forms.Padding(2);
            this.btnTestScale.Name = "btnTestScale";
            this.btnTestScale.Size = new System.Drawing.Size(161, 63);
            this.btnTestScale.TabIndex = 118;
            this.btnTestScale.Text = "Test scale";
            this.btnTestScale.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnTestScale.UseVisualStyleBackColor = true;
            this.btnTestScale.Click += new System.EventHandler(this.btnTestScale_Click);
            // 
            // cboScale
            // 
            this.cboScale.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboScale.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboScale.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboScale.FormattingEnabled = true;
            this.cboScale.Location = new System.Drawing.Point(6, 86);
            this.cboScale.Name = "cboScale";
            this.cboScale.Size = new System.Drawing.Size(358, 25);
            this.cboScale.TabIndex = 120;
            this.cboScale.SelectedIndexChanged += new System.EventHandler(this.cboScale_SelectedIndexChanged);
            // 
            // cboDispensingTypeOrder
            // 
            this.cboDispensingTypeOrder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboDispensingTypeOrder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboDispensingTypeOrder.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboDispensingTypeOrder.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboDispensingTypeOrder.FormattingEnabled = true;
            this.cboDispensingTypeOrder.Location = new System.Drawing.Point(188, 37);
            this.cboDispensingTypeOrder.Name = "cboDispensingTypeOrder";
            this.cboDispensingTypeOrder.Size = new System.Drawing.Size(176, 25);
            this.cboDispensingTypeOrder.TabIndex = 120;
            // 
            // cboDispensingType
            // 
            this.cboDispensingType.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cboDispensingType.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboDispensingType.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold);
            this.cboDispensingType.ForeColor = System.Drawing.Color.DodgerBlue;
            this.cboDispensingType.FormattingEnabled = true;
            this.cboDispensingType.Location = new System.Drawing.Point(8, 37);
            this.cboDispensingType.Name = "cboDispensingType";
            this.cboDispensingType.Size = new System.Drawing.Size(174, 25);
            this.cboDispensingType.TabIndex = 120;
            // 
            // label19
            // 
            this.label19.BackColor = System.Drawing.Color.Transparent;
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label19.Location = new System.Drawing.Point(188, 16);
            this.label19.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(176, 18);
            this.label19.TabIndex = 119;
            this.label19.Text = "Order";
            this.label19.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblScaleSelection
            // 
            this.lblScaleSelection.BackColor = System.Drawing.Color.Transparent;
            this.lblScaleSelection.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblScaleSelection.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblScaleSelection.Location = new System.Drawing.Point(8, 65);
            this.lblScaleSelection.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblScaleSelection.Name = "lblScaleSelection";
            this.lblScaleSelection.Size = new System.Drawing.Size(349, 18);
            this.lblScaleSelection.TabIndex = 119;
            this.lblScaleSelection.Text = "Scale selection";
            this.lblScaleSelection.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.DodgerBlue;
            this.label2.Location = new System.Drawing.Point(8, 16);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(174, 18);
            this.label2.TabIndex = 119;
            this.label2.Text = "Dispensing type";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // frmSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(396, 505);
            this.Controls.Add(this.tabSettings);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximumSize = new System.Drawing.Size(412, 539);
            this.MinimumSize = new System.Drawing.Size(412, 539);
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.tabSettings.ResumeLayout(false);
            this.tpGeneral.ResumeLayout(false);
            this.grAgitation.ResumeLayout(false);
            this.grEquipment.ResumeLayout(false);
            this.grEquipment.PerformLayout();
            this.tpPumps.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tpElevator.ResumeLayout(false);
            this.grElevator.ResumeLayout(false);
            this.grElevator.PerformLayout();
            this.grElevatorEncoder.ResumeLayout(false);
            this.tpScale.ResumeLayout(false);
            this.grScale.ResumeLayout(false);
            this.grScaleSettings.ResumeLayout(false);
            this.grScaleSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private HERO_UnitText.UnitRichTextBox utAgTimeOff;
        private System.Windows.Forms.Label label4;
        private HERO_UnitText.UnitRichTextBox utAgTimeOn;
        private System.Windows.Forms.Label lblMaxSmultaneous;
        private System.Windows.Forms.CheckBox checkCanSensor;
        private HERO_UnitText.UnitRichTextBox txtStartStopSpeedPerc;
        private System.Windows.Forms.CheckBox checkCupSensor;
        private System.Windows.Forms.Label lblStartStopSpeedPerc;
        private System.Windows.Forms.Label lblAcceleretionRamp;
        private HERO_UnitText.UnitRichTextBox txtAcceleretionRamp;
        private System.Windows.Forms.Label lblCupTimeOut;
        private HERO_UnitText.UnitRichTextBox txtCupTimeOut;
        private System.Windows.Forms.Label lblDecelerationRamp;
        private HERO_UnitText.UnitRichTextBox txtDecelerationRamp;
        private System.Windows.Forms.Label lblPumpBoostTime;
        private HERO_UnitText.UnitRichTextBox txtMaxSimultaneous;
        private HERO_UnitText.UnitRichTextBox txtDefaultBoostTime;
        private System.Windows.Forms.Label lblNofCanisters;
        private HERO_UnitText.UnitRichTextBox txtNumberOfCanisters;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnExit;
        public System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button btnDedicatedPump;
        private System.Windows.Forms.TabControl tabSettings;
        private System.Windows.Forms.TabPage tpGeneral;
        private System.Windows.Forms.TabPage tpPumps;
        private System.Windows.Forms.GroupBox grAgitation;
        private HERO_UnitText.UnitRichTextBox unitRichTextBox2;
        private HERO_UnitText.UnitRichTextBox unitRichTextBox1;
        private System.Windows.Forms.GroupBox grEquipment;
        private System.Windows.Forms.TabPage tpElevator;
        private System.Windows.Forms.GroupBox grElevator;
        private System.Windows.Forms.Label label15;
        private HERO_UnitText.UnitRichTextBox txtElevatorTimeOut;
        private HERO_UnitText.UnitRichTextBox txtElevatorCanSensorDealy;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cboFormulationSortingMode;
        private System.Windows.Forms.Label lblFormulationSortingMode;
        private System.Windows.Forms.CheckBox checkElevatorEnabled;
        private System.Windows.Forms.TabPage tpScale;
        private System.Windows.Forms.GroupBox grScale;
        private System.Windows.Forms.ComboBox cboDispensingType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox grScaleSettings;
        private System.Windows.Forms.Button btnTestScale;
        private System.Windows.Forms.ComboBox cboScale;
        private System.Windows.Forms.Label lblScaleSelection;
        private System.Windows.Forms.ComboBox cboScaleDataBits;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cboScaleParity;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cboScaleBaudRate;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cboScalePort;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cboScaleHandshake;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cboScaleStopBits;
        private System.Windows.Forms.Label label10;
        private HERO_UnitText.UnitRichTextBox utScaleDigits;
        private HERO_UnitText.UnitRichTextBox utScaleSteadyTolerance;
        private HERO_UnitText.UnitRichTextBox utScaleTareTolerance;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.CheckBox checkScaleAutodetectDigits;
        private System.Windows.Forms.Button btnAdvancedCanisters;
        private System.Windows.Forms.ComboBox cboElevatorMovementMode;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cboCombinedMode;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox checkUseRealTimeGravimetric;
        private System.Windows.Forms.ComboBox cboDispensingTypeOrder;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.GroupBox grElevatorEncoder;
        private System.Windows.Forms.Label label22;
        private HERO_UnitText.UnitRichTextBox utElevatorEncoderMaxHeight;
        private System.Windows.Forms.Label label20;
        private HERO_UnitText.UnitRichTextBox unitRichTextBox3;
        private HERO_UnitText.UnitRichTextBox utElevatorEncoderDelayAfterCanSensor;
        private System.Windows.Forms.Label label21;
        private HERO_UnitText.UnitRichTextBox unitRichTextBox5;
        private HERO_UnitText.UnitRichTextBox utElevatorEncoderTimeOut;
        private System.Windows.Forms.CheckBox checkElevatorEncoder;
        private System.Windows.Forms.Label label23;
        private HERO_UnitText.UnitRichTextBox utElevatorEncoderFactor;
        private System.Windows.Forms.CheckBox checkOpenCloseCapEveryDispense;
        private System.Windows.Forms.Button btnPurgeSettings;
    }
}

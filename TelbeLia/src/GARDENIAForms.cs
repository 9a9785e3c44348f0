/*
 * WinForms windows that work a GARDENIADispenser by hand. One shows the board version and every
 * status-word flag and can reset alarms; another toggles cup and elevator commands and runs one
 * pump; two tables edit the canisters and the boost time of each pump. Each window builds its
 * controls in code and takes its starting values from the dispenser or list passed in. The
 * manual-commands window sends on each change, while the tables write back when OK is pressed. The
 * manual-commands window changes the dispenser's GARDENIAManualCommands in place, so its flags
 * take part in every settings-control-word write until the window clears them on closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>The board's status word flag by flag, its version, and the alarm reset.</summary>
    public class frmGARDENIAServiceWindow : Form
    {
        private readonly GARDENIADispenser _Drv;
        private readonly bool _AllowEdit;
        public readonly ListBox lstStatus = new ListBox();
        public readonly Button btnRefresh = new Button();
        public readonly Button btnAlarmReset = new Button();

        public frmGARDENIAServiceWindow(GARDENIADispenser pDrv, bool pAllowEdit)
        {
            _Drv = pDrv;
            _AllowEdit = pAllowEdit;
            Text = "GARDENIA";
            ClientSize = new Size(360, 420);
            lstStatus.SetBounds(8, 8, 344, 360);
            btnRefresh.SetBounds(8, 380, 120, 30);
            btnRefresh.Text = "Refresh";
            btnRefresh.Click += (s, e) => RefreshData();
            btnAlarmReset.SetBounds(136, 380, 120, 30);
            btnAlarmReset.Text = "Reset alarm";
            // Without edit rights the reset button stays disabled, but refreshing is still
            // allowed.
            btnAlarmReset.Enabled = pAllowEdit;
            // The alarm is reset first and the list is reloaded afterwards, so the list shows the
            // status after the reset.
            btnAlarmReset.Click += (s, e) => { _Drv.RestoreAlarm(); RefreshData(); };
            Controls.AddRange(new Control[] { lstStatus, btnRefresh, btnAlarmReset });
            Load += (s, e) => RefreshData();
        }

        public void RefreshData()
        {
            lstStatus.Items.Clear();
            // The version is listed before the status read, so it still appears when the board
            // gives no answer.
            if (_Drv.BoardVersion != null) lstStatus.Items.Add("Version " + _Drv.BoardVersion.GetVersionString());
            // When the status read fails, the list ends at "No answer" and no flags are shown.
            if (!_Drv.RefreshStatus()) { lstStatus.Items.Add("No answer"); return; }
            lstStatus.Items.Add("Status " + _Drv.Status.StatusDescription());
            // Lists every flag in declaration order as 1 or 0, read from the status just
            // refreshed.
            foreach (E_GARDENIAStatusWordFlags f in Enum.GetValues(typeof(E_GARDENIAStatusWordFlags)))
                lstStatus.Items.Add(f + ": " + (_Drv.Status.GetStatusWordFlag(f) ? "1" : "0"));
        }
    }

    /// <summary>The manual commands: cup, elevator up/down, and running a pump by hand.</summary>
    public class frmGARDENIAManualCommands : Form
    {
        private readonly GARDENIADispenser _Drv;
        public readonly CheckBox chkCupOpen = new CheckBox();
        public readonly CheckBox chkElevatorUp = new CheckBox();
        public readonly CheckBox chkElevatorDown = new CheckBox();
        public readonly NumericUpDown numCircuit = new NumericUpDown();
        public readonly CheckBox chkPumpRun = new CheckBox();

        public frmGARDENIAManualCommands(GARDENIADispenser pDrv, int pCircuits, Form pOwnerForm)
        {
            _Drv = pDrv;
            if (pOwnerForm != null) Owner = pOwnerForm;
            Text = "GARDENIA";
            ClientSize = new Size(300, 200);
            // m is the object held by the dispenser's ManualCommands, and every handler below
            // changes its fields directly.
            GARDENIAManualCommands m = _Drv.ManualCommands;
            chkCupOpen.SetBounds(8, 8, 280, 24); chkCupOpen.Text = "Cup open"; chkCupOpen.Checked = m.CupOpenCmd;
            chkElevatorUp.SetBounds(8, 36, 280, 24); chkElevatorUp.Text = "Elevator up"; chkElevatorUp.Checked = m.ElevatorUpCmd;
            chkElevatorDown.SetBounds(8, 64, 280, 24); chkElevatorDown.Text = "Elevator down"; chkElevatorDown.Checked = m.ElevatorDownCmd;
            // The circuit spinner runs from 1 to the number of circuits. Math.Max keeps the
            // maximum at least 1 when pCircuits is 0 or less.
            numCircuit.SetBounds(8, 100, 80, 24); numCircuit.Minimum = 1; numCircuit.Maximum = Math.Max(1, pCircuits);
            // The stored circuit is clamped into that range, because setting Value outside it
            // would throw. For example, 20 with 16 circuits shows 16, and 0 shows 1.
            numCircuit.Value = Math.Max(1, Math.Min(m.ManualPumpCircuit, (int)numCircuit.Maximum));
            chkPumpRun.SetBounds(100, 100, 180, 24); chkPumpRun.Text = "Run pump";
            chkCupOpen.CheckedChanged += (s, e) => { m.CupOpenCmd = chkCupOpen.Checked; Send(); };
            // Up and down exclude each other. Checking Up unchecks Down, whose own handler clears
            // its flag and sends first, so one click can send the word twice, the last time with
            // up set and down clear.
            chkElevatorUp.CheckedChanged += (s, e) => { m.ElevatorUpCmd = chkElevatorUp.Checked; if (chkElevatorUp.Checked) chkElevatorDown.Checked = false; Send(); };
            chkElevatorDown.CheckedChanged += (s, e) => { m.ElevatorDownCmd = chkElevatorDown.Checked; if (chkElevatorDown.Checked) chkElevatorUp.Checked = false; Send(); };
            // The circuit is read from the spinner only when the run box changes. Changing the
            // spinner while the pump runs does not move the command to another pump.
            chkPumpRun.CheckedChanged += (s, e) => { m.ManualPumpCircuit = (int)numCircuit.Value; m.WriteManualPumpControlWord(chkPumpRun.Checked); };
            // On closing, the cup and elevator flags are cleared and a running pump is stopped.
            // The control word is then written even with AutoSendCmd off, so the cleared flags
            // reach the board.
            FormClosing += (s, e) => { m.SetAllDisabled(); if (chkPumpRun.Checked) m.WriteManualPumpControlWord(false); m.WriteSettingsControlWord(); };
            Controls.AddRange(new Control[] { chkCupOpen, chkElevatorUp, chkElevatorDown, numCircuit, chkPumpRun });
        }

        private void Send()
        {
            // With AutoSendCmd off, a change only updates the flags in m and reaches the board at
            // a later control-word write.
            if (_Drv.ManualCommands.AutoSendCmd) _Drv.ManualCommands.WriteSettingsControlWord();
        }
    }

    /// <summary>The canisters: circuit, name, capacity and level; OK saves what was changed.</summary>
    public class frmGARDENIACanisters : Form
    {
        protected readonly GARDENIADispenser _Drv;
        public readonly DataGridView grid = new DataGridView();
        public readonly Button btnOk = new Button();

        public frmGARDENIACanisters(GARDENIADispenser pDrv, bool pAllowEditCode)
        {
            _Drv = pDrv;
            Text = "GARDENIA";
            ClientSize = new Size(520, 420);
            grid.SetBounds(8, 8, 504, 360);
            grid.AllowUserToAddRows = false;
            grid.Columns.Add("Circuit", "Circuit");
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Capacity", "Capacity");
            grid.Columns.Add("Level", "Level");
            // The circuit column is always read only, and the name column is editable only with
            // pAllowEditCode.
            grid.Columns[0].ReadOnly = true;
            grid.Columns[1].ReadOnly = !pAllowEditCode;
            // Rows follow the order of the dispenser's canister list, and SaveData maps row i back
            // to canister i by that order.
            foreach (Canister c in _Drv.Canisters)
                grid.Rows.Add(c.Circuit, c.CanisterName, c.Settings.Capacity, c.LocalData.CurrentLevel);
            btnOk.SetBounds(8, 380, 100, 30);
            btnOk.Text = "OK";
            btnOk.Click += (s, e) => { if (SaveData()) DialogResult = DialogResult.OK; };
            Controls.AddRange(new Control[] { grid, btnOk });
        }

        public bool SaveData()
        {
            // Stops at the shorter of the rows and the canisters, so neither list is indexed past
            // its end.
            for (int i = 0; i < grid.Rows.Count && i < _Drv.Canisters.Count; i++)
            {
                Canister c = _Drv.Canisters[i];
                c.CanisterName = Convert.ToString(grid.Rows[i].Cells[1].Value);
                c.Settings.Capacity = Convert.ToDouble(grid.Rows[i].Cells[2].Value);
                c.LocalData.CurrentLevel = Convert.ToDouble(grid.Rows[i].Cells[3].Value);
            }
            // The dialog closes with OK only when saving the whole list returns true; otherwise
            // the form stays open.
            return _Drv.Canisters.SaveAll();
        }
    }

    /// <summary>The canisters page of the settings (the same table as the canisters form).</summary>
    public class frmAdvCanisters : frmGARDENIACanisters
    {
        public frmAdvCanisters(GARDENIADispenser pDrv, bool pAllowEditCode) : base(pDrv, pAllowEditCode) { }
    }

    /// <summary>The boost time of each pump; OK writes them into the settings' list.</summary>
    public class frmDedicatedPumpBoostTime : Form
    {
        private readonly GARDENIASettings _Settings;
        private readonly List<int> _BoostTimes;
        public readonly DataGridView grid = new DataGridView();
        public readonly Button btnOk = new Button();

        public frmDedicatedPumpBoostTime(GARDENIASettings pSettings, List<int> pBoostTimes, int pCount)
        {
            _Settings = pSettings;
            // The caller's list itself is kept and is padded next with DefaultBoostTime up to
            // pCount, so rows 0 to pCount-1 all have a value. The padding stays in the list even
            // if the dialog is cancelled.
            _BoostTimes = pBoostTimes;
            while (_BoostTimes.Count < pCount) _BoostTimes.Add(pSettings.DefaultBoostTime);
            Text = "GARDENIA";
            ClientSize = new Size(300, 420);
            grid.SetBounds(8, 8, 284, 360);
            grid.AllowUserToAddRows = false;
            grid.Columns.Add("Pump", "Pump");
            grid.Columns.Add("BoostTime", "ms");
            grid.Columns[0].ReadOnly = true;
            // Pumps are shown counting from 1, while list index i holds pump i+1.
            for (int i = 0; i < pCount; i++) grid.Rows.Add(i + 1, _BoostTimes[i]);
            btnOk.SetBounds(8, 380, 100, 30);
            btnOk.Text = "OK";
            btnOk.Click += (s, e) => { SaveData(); DialogResult = DialogResult.OK; };
            Controls.AddRange(new Control[] { grid, btnOk });
        }

        public void SaveData()
        {
            // Each row is written back into the same list by position; nothing is saved to a file
            // here.
            for (int i = 0; i < grid.Rows.Count; i++) _BoostTimes[i] = Convert.ToInt32(grid.Rows[i].Cells[1].Value);
        }
    }
}

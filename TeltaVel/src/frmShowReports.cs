/*
 * Loads dispensing reports for a date range from one or more OleDb sources, shows them in a
 * read-only grid and exports the visible grid columns to CSV or XLS. The constructor only stores
 * the range and the names. OnLoad calls LoadReportsData, which gathers formulas from each
 * connection, sizes the columns from the largest counts seen and fills one row per dispensed can.
 * The column offsets it sets are reused while filling each row. The export methods read the grid
 * back, so they write exactly what the grid holds.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using TeltaVel.Properties;
using SolviVio;
using HERO_UnitText;

namespace TeltaVel
{
    public class frmShowReports : Form
    {
        private string _CustomerName = "";
        private DateTime _EndDate;
        private bool _AllowCustomerManagement;
        /// <summary>
        /// Column offsets set in LoadReportsData. There are five fixed columns, then the SF
        /// columns, one Base column, the key columns and, last, a code/quantity pair for each
        /// component.
        /// </summary>
        private int _StartingFormula;
        private int _StartingKeys;
        private int _StartingSF;
        private DateTime _StartDate;
        private int _StartingBase;
        private string _StoreName = "";
        /// <summary>
        /// Becomes true once any formula has a non-empty operator. While it is false, the Operator
        /// column is hidden, so both exports also leave it out.
        /// </summary>
        private bool _ShowOperators;

        /// <summary>
        /// pStartDate and pEndDate are OLE Automation dates. Zero or a negative value picks a fixed
        /// default start, or today as the end. Only the date part is kept, so the range covers
        /// whole days.
        /// </summary>
        public frmShowReports(double pStartDate, double pEndDate, string pStoreName, string pCustomerName, bool pAllowCustomerManagement)
        {
            this.InitializeComponent();
            // Any failure here is swallowed and leaves the remaining fields at their defaults. For
            // example, FromOADate rejects an out-of-range value.
            try
            {
                if (pStartDate > 0)
                {
                    _StartDate = DateTime.FromOADate(pStartDate).Date;
                }
                else
                {
                    _StartDate = new DateTime(2012, 1, 1);
                }
                if (pEndDate > 0)
                {
                    _EndDate = DateTime.FromOADate(pEndDate).Date;
                }
                else
                {
                    _EndDate = DateTime.Now.Date;
                }
                _CustomerName = pCustomerName;
                _StoreName = pStoreName;
                _AllowCustomerManagement = pAllowCustomerManagement;
            }
            catch
            {
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Data is loaded before base.OnLoad, so the grid is already filled when the Load
                // event is raised.
                LoadReportsData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The designer starts Exit disabled. It is enabled here even after a load error, so
            // the form can still be closed.
            btnExit.Enabled = true;
            base.OnLoad(e);
        }

        private void LoadReportsData()
        {
            // Stays false when loading fails or returns no formulas, which keeps the Export button
            // disabled at the end.
            bool dataAvailable = false;
            frmWait w = null;
            try
            {
                UseWaitCursor = true;
                // The wait window is only a visual hint; if it cannot be shown, loading carries on
                // without it.
                try
                {
                    w = new frmWait();
                    w.Show();
                    w.Activate();
                }
                catch
                {
                }
                // The connection strings returned for the range are read in order, and each one's
                // formulas are appended to one merged list.
                List<string> connectionList = SolviVio.Common.GetOleDbConnectionStrings(_StartDate, _EndDate);
                ReportFormulaList allFormulaReports = new ReportFormulaList();
                foreach (string conStr in connectionList)
                {
                    OleDbConnection con = new OleDbConnection(conStr);
                    con.Open();
                    ReportSupportData supportedData = Common.GetSupportData(con);
                    int dateStart = 0;
                    int dateEnd = 0;
                    // Only the first source gets the start bound and only the last gets the end
                    // bound. Sources in between pass 0 for both. With a single source, both bounds
                    // apply to it.
                    if (conStr.Equals(connectionList[0]))
                    {
                        dateStart = (int)_StartDate.ToOADate();
                    }
                    if (conStr.Equals(connectionList[connectionList.Count - 1]))
                    {
                        dateEnd = (int)_EndDate.ToOADate();
                    }
                    ReportFormulaList formulaReports = Common.GetFormulas(con, dateStart, dateEnd, supportedData);
                    con.Close();
                    allFormulaReports.AddReportFormulaList(formulaReports);
                }
                // These unit settings decide further down whether quantities are shown by weight
                // or by volume.
                Unit uni = SelbeBex.Statics.GalraTo.GetTintWiseUnitSettings().ComponentsUnit;
                dataAvailable = ((allFormulaReports != null) && (allFormulaReports.Count > 0));

                // Rows and columns are rebuilt from scratch each time, because the column count
                // depends on the loaded data.
                dgReports.SuspendLayout();
                dgReports.Rows.Clear();
                dgReports.Columns.Clear();

                if (dataAvailable)
                {
                    // Example: MaxSFCount 2, MaxKeysCount 3 and MaxCompsCount 4 give SF columns
                    // 5-6, Base at 7, keys at 8-10, formula starting at 11, and 11 + 4*2 = 19
                    // columns in total.
                    _StartingSF = 5;
                    _StartingBase = _StartingSF + allFormulaReports.MaxSFCount;
                    _StartingKeys = _StartingBase + 1;
                    _StartingFormula = _StartingKeys + allFormulaReports.MaxKeysCount;
                    // Columns are sized for the largest counts across all formulas. A formula with
                    // fewer SF values, keys or components leaves its trailing cells empty.
                    int count = _StartingFormula + (allFormulaReports.MaxCompsCount * 2);
                    for (int i = 0; i < count; i++)
                    {
                        dgReports.Columns.Add(new DataGridViewTextBoxColumn());
                        dgReports.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                    }
                    dgReports.Columns[0].HeaderText = "Store #";
                    dgReports.Columns[1].HeaderText = "Operator";
                    dgReports.Columns[2].HeaderText = "Date";
                    dgReports.Columns[3].HeaderText = "Time";
                    dgReports.Columns[4].HeaderText = "Can Size";
                    for (int i = 0; i < allFormulaReports.MaxSFCount; i++)
                    {
                        dgReports.Columns[i + _StartingSF].HeaderText = allFormulaReports.Config.GetSFName(i);
                    }
                    dgReports.Columns[_StartingBase].HeaderText = "Base";
                    for (int i = 0; i < allFormulaReports.MaxKeysCount; i++)
                    {
                        dgReports.Columns[i + _StartingKeys].HeaderText = allFormulaReports.Config.GetKeyName(i);
                    }
                    for (int i = 0; i < allFormulaReports.MaxCompsCount; i++)
                    {
                        dgReports.Columns[_StartingFormula + (i * 2)].HeaderText = "Col #" + (i + 1);
                        dgReports.Columns[(_StartingFormula + (i * 2)) + 1].HeaderText = "Col #" + (i + 1) + " Qty";
                    }
                    foreach (ReportFormula rf in allFormulaReports)
                    {
                        // Formulas with no dispensed cans add no rows. Each dispensing becomes its
                        // own row and repeats the formula's data.
                        if ((rf.DispensedCans != null) && (rf.DispensedCans.Count > 0))
                        {
                            foreach (ReportDispensing rd in rf.DispensedCans)
                            {
                                dgReports.Rows.Add();
                                DataGridViewRow dgvRow = dgReports.Rows[dgReports.Rows.Count - 1];
                                dgvRow.Cells[0].Value = _StoreName;
                                dgvRow.Cells[1].Value = rf.Operator;
                                if (rf.Operator != "")
                                {
                                    _ShowOperators = true;
                                }
                                dgvRow.Cells[2].Value = rd.ManagedDate.ToShortDateString();
                                dgvRow.Cells[3].Value = rd.ManagedDate.ToShortTimeString();
                                // The Can cell uses the can description, then "#" plus the can ID,
                                // and is empty when the ID is not positive.
                                if (rf.Can != null)
                                {
                                    dgvRow.Cells[4].Value = rf.Can.Description;
                                }
                                else if (rf.Can_ID > 0)
                                {
                                    dgvRow.Cells[4].Value = "#" + rf.Can_ID;
                                }
                                else
                                {
                                    dgvRow.Cells[4].Value = "";
                                }
                                for (int x = 0; x < rf.SFList.Count; x++)
                                {
                                    dgvRow.Cells[_StartingSF + x].Value = rf.SFList[x];
                                }
                                dgvRow.Cells[_StartingBase].Value = rf.Base_Name;
                                for (int x = 0; x < rf.Keys.Count; x++)
                                {
                                    dgvRow.Cells[_StartingKeys + x].Value = rf.Keys[x];
                                }
                                // Component i goes into the column pair at _StartingFormula + 2i.
                                // The first cell holds the code, or "#" plus the ID, or is empty;
                                // the second holds the formatted quantity.
                                for (int i = 0; i < rd.Count; i++)
                                {
                                    if (rd[i].Component != null)
                                    {
                                        dgvRow.Cells[_StartingFormula + (i * 2)].Value = rd[i].Component.Code;
                                    }
                                    else if (rd[i].IDComponent > 0)
                                    {
                                        dgvRow.Cells[_StartingFormula + (i * 2)].Value = "#" + rd[i].IDComponent;
                                    }
                                    else
                                    {
                                        dgvRow.Cells[_StartingFormula + (i * 2)].Value = "";
                                    }
                                    // ByWeight picks the gram amount, otherwise the millilitre
                                    // amount; the Unit object turns it into display text.
                                    if (uni.ByWeight)
                                    {
                                        dgvRow.Cells[(_StartingFormula + (i * 2)) + 1].Value = uni.GetStringFromG(rd[i].Dispensed.G);
                                    }
                                    else
                                    {
                                        dgvRow.Cells[(_StartingFormula + (i * 2)) + 1].Value = uni.GetStringFromMl(rd[i].Dispensed.Ml);
                                    }
                                }
                            }
                        }
                    }
                    if (!_ShowOperators)
                    {
                        dgReports.Columns[1].Visible = false;
                    }
                }

                // If an exception occurs above, this line is skipped and the error is shown
                // instead.
                dgReports.ResumeLayout();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Cleanup runs after the catch, so the cursor, wait window and Export button are reset
            // whether loading succeeded or not.
            UseWaitCursor = false;
            try
            {
                if (w != null)
                {
                    w.Close();
                    w.Dispose();
                    w = null;
                }
            }
            catch
            {
            }
            try
            {
                btnExport.Enabled = dataAvailable;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the grid into an Excel 8.0 workbook through the Jet OLE DB provider. HDR=YES
        /// makes the first sheet row hold the column names.
        /// </summary>
        private void ExportXls(string pFullPath)
        {
            try
            {
                OleDbConnection con = new OleDbConnection();
                con.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pFullPath + ";Extended Properties=\"Excel 8.0;HDR=YES\"";
                con.Open();

                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = con;

                string cols = "";
                string vals = "";
                // Only visible columns are used, so a hidden Operator column is left out here and
                // in the value loop below alike.
                for (int i = 0; i < dgReports.Columns.Count; i++)
                {
                    if (dgReports.Columns[i].Visible)
                    {
                        if (cols != "")
                        {
                            cols += ", ";
                            vals += ", ";
                        }
                        // Single quotes are doubled and each name is wrapped in brackets. Every
                        // column is declared as char(255) text.
                        string colname = dgReports.Columns[i].HeaderText.Replace("'", "''");
                        cols += "[" + colname + "] char(255)";
                        vals += "[" + colname + "]";
                    }
                }
                cmd.CommandText = "CREATE TABLE [TintWise_Reports] (" + cols + ")";
                cmd.ExecuteNonQuery();
                
                for (int i = 0; i < dgReports.Rows.Count; i++)
                {
                    string content = "";
                    // Parameters are cleared for each row. OleDb binds the "?" placeholders by
                    // position, so values must be added in the same column order as vals.
                    cmd.Parameters.Clear();
                    for (int x = 0; x < dgReports.Columns.Count; x++)
                    {
                        if (dgReports.Columns[x].Visible)
                        {
                            if (content != "")
                            {
                                content += ", ";
                            }
                            object o = dgReports.Rows[i].Cells[x].Value;
                            if (o == null)
                            {
                                // Empty cells become empty strings, so every placeholder gets a
                                // value.
                                o = "";
                            }
                            content += "?";
                            cmd.Parameters.AddWithValue("@p" + x, o.ToString());
                        }
                    }
                    cmd.CommandText = "INSERT INTO [TintWise_Reports] (" + vals + ") values (" + content + ")";
                    cmd.ExecuteNonQuery();
                }
                con.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes a header line, then one line per grid row, using visible columns only and each
        /// value's ToString text.
        /// </summary>
        private void ExportCSV(string pFullPath)
        {
            try
            {
                UseWaitCursor = true;
                // The current culture's list separator is used, for example a comma in some
                // cultures and a semicolon in others. Every field, including the last one, is
                // followed by it.
                string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                StreamWriter wr = new StreamWriter(pFullPath);
                string line = "";
                for (int i = 0; i < dgReports.Columns.Count; i++)
                {
                    if (dgReports.Columns[i].Visible)
                    {
                        line += dgReports.Columns[i].HeaderText + sep;
                    }
                }
                wr.WriteLine(line);
                for (int i = 0; i < dgReports.Rows.Count; i++)
                {
                    line = "";
                    for (int x = 0; x < dgReports.Columns.Count; x++)
                    {
                        if (dgReports.Columns[x].Visible)
                        {
                            object o = dgReports.Rows[i].Cells[x].Value;
                            if (o == null)
                            {
                                o = "";
                            }
                            line += o.ToString() + sep;
                        }
                    }
                    wr.WriteLine(line);
                }
                wr.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            UseWaitCursor = false;
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Asks for a file path, exports in the format of the chosen filter and remembers that
        /// filter in user settings. Any export error is shown in a message box.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog sf = new SaveFileDialog();
                sf.AddExtension = true;
                sf.Filter = "CSV Excel File|*.csv|XLS Excel file|*.xls";
                try
                {
                    // FilterIndex is one-based: 1 is CSV and 2 is XLS, matching the switch below.
                    // The stored setting defaults to 1.
                    sf.FilterIndex = Settings.Default.ExportFilterIndex;
                }
                catch
                {
                }
                // The default name is today's short date, with characters not allowed in file
                // names, such as '/', replaced by '_'.
                string nm = DateTime.Now.ToShortDateString();
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    nm = nm.Replace(c, '_');
                }
                sf.FileName = nm;
                DialogResult dr = sf.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    // Any existing file at the chosen path is deleted first, so the export starts
                    // from no file.
                    if (File.Exists(sf.FileName))
                    {
                        File.Delete(sf.FileName);
                    }
                    switch (sf.FilterIndex)
                    {
                        case 1:
                            ExportCSV(sf.FileName);
                            break;
                        case 2:
                            ExportXls(sf.FileName);
                            break;
                    }
                    try
                    {
                        // The setting is saved only when the chosen filter differs from the stored
                        // one. Failures to save are ignored.
                        if (Settings.Default.ExportFilterIndex != sf.FilterIndex)
                        {
                            Settings.Default.ExportFilterIndex = sf.FilterIndex;
                            Settings.Default.Save();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Disposes the designer's component container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShowReports));
            btnExit = new System.Windows.Forms.Button();
            imageList1 = new System.Windows.Forms.ImageList(components);
            btnExport = new System.Windows.Forms.Button();
            dgReports = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(dgReports)).BeginInit();
            SuspendLayout();
            // 
            // btnExit
            // 
            btnExit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnExit.Enabled = false;
            btnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnExit.ForeColor = System.Drawing.Color.DarkOrange;
            btnExit.ImageIndex = 0;
            btnExit.ImageList = imageList1;
            btnExit.Location = new System.Drawing.Point(427, 305);
            btnExit.Name = "btnExit";
            btnExit.Size = new System.Drawing.Size(182, 74);
            btnExit.TabIndex = 0;
            btnExit.Text = "Exit";
            btnExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += btnExit_Click;
            // 
            // imageList1
            // 
            imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            imageList1.TransparentColor = System.Drawing.Color.Transparent;
            imageList1.Images.SetKeyName(0, "undo.ico");
            imageList1.Images.SetKeyName(1, "110.ICO");
            // 
            // btnExport
            // 
            btnExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnExport.Enabled = false;
            btnExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnExport.ForeColor = System.Drawing.Color.DarkOrange;
            btnExport.ImageIndex = 1;
            btnExport.ImageList = imageList1;
            btnExport.Location = new System.Drawing.Point(239, 305);
            btnExport.Name = "btnExport";
            btnExport.Size = new System.Drawing.Size(182, 74);
            btnExport.TabIndex = 1;
            btnExport.Text = "Export";
            btnExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btnExport.UseVisualStyleBackColor = true;
            btnExport.Click += btnExport_Click;
            // 
            // dgReports
            // 
            dgReports.AllowUserToAddRows = false;
            dgReports.AllowUserToDeleteRows = false;
            dgReports.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            dgReports.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgReports.Location = new System.Drawing.Point(2, 3);
            dgReports.Name = "dgReports";
            dgReports.ReadOnly = true;
            dgReports.Size = new System.Drawing.Size(607, 296);
            dgReports.TabIndex = 2;
            // 
            // frmShowReports
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(612, 381);
            Controls.Add(dgReports);
            Controls.Add(btnExport);
            Controls.Add(btnExit);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "frmShowReports";
            Text = "Reports advanced view";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(dgReports)).EndInit();
            ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button btnExport;
        /// <summary>
        /// Filled by LoadReportsData. Both export methods read its visible columns and rows.
        /// </summary>
        private System.Windows.Forms.DataGridView dgReports;
        #endregion
    }
}

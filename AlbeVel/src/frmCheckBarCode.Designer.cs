namespace AlbeVel
{
    partial class frmCheckBarCode
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCheckBarCode));
            this.lblStartMsg = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btn_Stop = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lbDescription = new System.Windows.Forms.Label();
            this.btnOverride = new System.Windows.Forms.Button();
            this.btnChangeBarCode = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblReqestCode = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStartMsg
            // 
            this.lblStartMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStartMsg.AutoSize = true;
            this.lblStartMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartMsg.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblStartMsg.Location = new System.Drawing.Point(11, 48);
            this.lblStartMsg.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblStartMsg.Name = "lblStartMsg";
            this.lblStartMsg.Size = new System.Drawing.Size(171, 17);
            this.lblStartMsg.TabIndex = 3;
            this.lblStartMsg.Text = "Waiting for bar code...";
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblMessage.Location = new System.Drawing.Point(12, 76);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(72, 17);
            this.lblMessage.TabIndex = 5;
            this.lblMessage.Text = "Message";
            // 
            // btn_Stop
            // 
            this.btn_Stop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Stop.Enabled = false;
            this.btn_Stop.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Stop.ForeColor = System.Drawing.Color.DarkOrange;
            this.btn_Stop.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btn_Stop.ImageIndex = 1;
            this.btn_Stop.ImageList = this.imageList1;
            this.btn_Stop.Location = new System.Drawing.Point(363, 112);
            this.btn_Stop.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.Size = new System.Drawing.Size(178, 77);
            this.btn_Stop.TabIndex = 4;
            this.btn_Stop.TabStop = false;
            this.btn_Stop.Text = "Undo";
            this.btn_Stop.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btn_Stop.UseVisualStyleBackColor = true;
            this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
            this.btn_Stop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btn_Stop_MouseDown);
            this.btn_Stop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btn_Stop_MouseUp);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "save.ico");
            this.imageList1.Images.SetKeyName(1, "undo.ico");
            this.imageList1.Images.SetKeyName(2, "Auto Correct-Options.ico");
            this.imageList1.Images.SetKeyName(3, "Edit.ico");
            // 
            // lbDescription
            // 
            this.lbDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbDescription.AutoSize = true;
            this.lbDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDescription.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lbDescription.Location = new System.Drawing.Point(199, 9);
            this.lbDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbDescription.Name = "lbDescription";
            this.lbDescription.Size = new System.Drawing.Size(131, 25);
            this.lbDescription.TabIndex = 6;
            this.lbDescription.Text = "Description";
            this.lbDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnOverride
            // 
            this.btnOverride.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOverride.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOverride.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnOverride.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnOverride.ImageIndex = 2;
            this.btnOverride.ImageList = this.imageList1;
            this.btnOverride.Location = new System.Drawing.Point(4, 112);
            this.btnOverride.Margin = new System.Windows.Forms.Padding(2);
            this.btnOverride.Name = "btnOverride";
            this.btnOverride.Size = new System.Drawing.Size(178, 77);
            this.btnOverride.TabIndex = 7;
            this.btnOverride.TabStop = false;
            this.btnOverride.Text = "Override";
            this.btnOverride.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnOverride.UseVisualStyleBackColor = true;
            this.btnOverride.Visible = false;
            this.btnOverride.Click += new System.EventHandler(this.btnOverride_Click);
            this.btnOverride.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnOverride_MouseDown);
            this.btnOverride.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnOverride_MouseUp);
            // 
            // btnChangeBarCode
            // 
            this.btnChangeBarCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnChangeBarCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnChangeBarCode.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnChangeBarCode.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnChangeBarCode.ImageIndex = 3;
            this.btnChangeBarCode.ImageList = this.imageList1;
            this.btnChangeBarCode.Location = new System.Drawing.Point(183, 112);
            this.btnChangeBarCode.Margin = new System.Windows.Forms.Padding(2);
            this.btnChangeBarCode.Name = "btnChangeBarCode";
            this.btnChangeBarCode.Size = new System.Drawing.Size(178, 77);
            this.btnChangeBarCode.TabIndex = 8;
            this.btnChangeBarCode.TabStop = false;
            this.btnChangeBarCode.Text = "Type manually";
            this.btnChangeBarCode.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnChangeBarCode.UseVisualStyleBackColor = true;
            this.btnChangeBarCode.Click += new System.EventHandler(this.btnChangeBarCode_Click);
            this.btnChangeBarCode.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnChangeBarCode_MouseDown);
            this.btnChangeBarCode.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnChangeBarCode_MouseUp);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblReqestCode});
            this.statusStrip1.Location = new System.Drawing.Point(0, 191);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(544, 22);
            this.statusStrip1.TabIndex = 9;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblReqestCode
            // 
            this.lblReqestCode.Name = "lblReqestCode";
            this.lblReqestCode.Size = new System.Drawing.Size(0, 17);
            // 
            // frmCheckBarCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(544, 213);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnChangeBarCode);
            this.Controls.Add(this.btnOverride);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btn_Stop);
            this.Controls.Add(this.lblStartMsg);
            this.Controls.Add(this.lbDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(533, 184);
            this.Name = "frmCheckBarCode";
            this.Text = "Bar code reader";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCheckBarCode_FormClosing);
            this.Load += new System.EventHandler(this.frmCheckBarCode_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmCheckBarCode_KeyUp);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblStartMsg;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btn_Stop;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label lbDescription;
        private System.Windows.Forms.Button btnOverride;
        private System.Windows.Forms.Button btnChangeBarCode;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblReqestCode;
    }
}

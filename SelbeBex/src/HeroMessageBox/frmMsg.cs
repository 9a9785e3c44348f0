/*
 * Builds one message box dialog from the settings of an HMessageBox. The constructor lays out a
 * title strip, an icon panel beside the text label, and a bottom row of buttons. OnLoad then
 * copies the box's title, text, icon and buttons in, and makes each listed button in the style of
 * the btn1 template. It then sizes the form, either fitted to the measured text or from fixed or
 * percent values, and places it centred or at given coordinates. Clone gives a new form for the
 * same box that carries over the template styles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelbeBex.HeroMessageBox
{
    /// <summary>
    /// The form of HMessageBox: title strip, icon, message and buttons. lblText, btn1, pnlIcon,
    /// pnlContainer and ssTitle are the style templates HMessageBox exposes; the buttons shown are
    /// made in btn1's style, or btn1 itself answers OK when the message box has no buttons.
    /// </summary>
    public class frmMsg : Form, ICloneable
    {
        /// <summary>
        /// Read by OnLoad, NewStyledButton and GetLocation; it must not be null when the form
        /// loads.
        /// </summary>
        internal HMessageBox _MsgBox;

        public StatusStrip ssTitle;
        public ToolStripStatusLabel lblTitle;
        public Panel pnlContainer;
        public Panel pnlIcon;
        public Label lblText;
        public FlowLayoutPanel pnlButtons;
        public Button btn1;

        public frmMsg(HMessageBox pMsgBox)
        {
            _MsgBox = pMsgBox;

            ssTitle = new StatusStrip { Dock = DockStyle.Top, SizingGrip = false };
            lblTitle = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            ssTitle.Items.Add(lblTitle);
            pnlIcon = new Panel { Dock = DockStyle.Left, Width = 48, BackgroundImageLayout = ImageLayout.Center };
            lblText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6) };
            pnlContainer = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            pnlContainer.Controls.Add(lblText);
            pnlContainer.Controls.Add(pnlIcon);
            btn1 = new Button { Name = "btn1", AutoSize = true, MinimumSize = new Size(80, 28), DialogResult = DialogResult.OK };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
            pnlButtons.Controls.Add(btn1);

            // The last control added is docked first: ssTitle takes the top, pnlButtons the
            // bottom, and pnlContainer fills the rest. In the same way pnlIcon, added after
            // lblText, takes the left edge before the label fills the rest.
            Controls.Add(pnlContainer);
            Controls.Add(pnlButtons);
            Controls.Add(ssTitle);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            // Manual, so the Location computed in OnLoad is the one the form opens at.
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            HMessageBox vBox = _MsgBox;
            Text = vBox.Title;
            lblTitle.Text = vBox.Title;
            lblText.Text = vBox.Text;
            // Without the control box neither the close nor the minimize button shows, so it stays
            // on when either is wanted.
            ControlBox = vBox.ShowCloseButton || vBox.ShowReduceToIconButton;
            MinimizeBox = vBox.ShowReduceToIconButton;
            pnlIcon.BackgroundImage = vBox.MessageIcon;
            pnlIcon.Visible = vBox.MessageIcon != null;

            // The list holds the buttons right to left: its first entry is the rightmost.
            if (vBox.Buttons != null && vBox.Buttons.Count > 0)
            {
                // btn1 leaves the row but is kept as the style template that NewStyledButton
                // reads.
                pnlButtons.Controls.Remove(btn1);
                foreach (HMessageBoxButton vItem in vBox.Buttons)
                {
                    Button vButton = NewStyledButton(vItem);
                    pnlButtons.Controls.Add(vButton);
                    // Buttons are matched by reference; if the same item appears more than once,
                    // the last one added wins.
                    if (vItem == vBox.DefaultButton) AcceptButton = vButton;
                    if (vItem == vBox.CancelButton) CancelButton = vButton;
                }
            }
            else
            {
                // A caption the caller gave the template is kept; only an empty one becomes the
                // system OK text.
                if (btn1.Text == "") btn1.Text = SelbeBex.Statics.StringConversions.GetSystemString(DialogResult.OK);
                AcceptButton = btn1;
            }
            if (vBox.FitToSizeMessageText)
                SelbeBex.Statics.Functions.SetFitToSizeFont(lblText, vBox.FitToSizeMessageMaxFontSize, vBox.FitToSizeMessageMinFontSize);

            // The size is set before the location because centring in GetLocation uses the form's
            // current Width and Height.
            ClientSize = new Size(GetSize(vBox.WidthType, vBox.WidthValue, vBox.MaxWidth, true), GetSize(vBox.HeightType, vBox.HeightValue, vBox.MaxHeight, false));
            Location = new Point(GetLocation(vBox.LeftType, vBox.LeftValue, true), GetLocation(vBox.TopType, vBox.TopValue, false));
            // This goes through every control of the row, which is btn1 alone when the box has no
            // buttons.
            if (vBox.FitToSizeButtonText)
                foreach (Control vButton in pnlButtons.Controls)
                    SelbeBex.Statics.Functions.SetFitToSizeFont(vButton, vBox.FitToSizeButtonMaxFontSize, vBox.FitToSizeButtonMinFontSize);
            base.OnLoad(e);
        }

        /// <summary>
        /// The look comes from btn1, while the text, image and result come from the item.
        /// UseMnemonic follows AllowButtonShortCut, so with shortcuts off an ampersand is shown as
        /// a plain character.
        /// </summary>
        private Button NewStyledButton(HMessageBoxButton pItem)
        {
            Button vButton = new Button
            {
                AutoSize = btn1.AutoSize,
                MinimumSize = btn1.MinimumSize,
                Size = btn1.Size,
                Font = btn1.Font,
                ForeColor = btn1.ForeColor,
                BackColor = btn1.BackColor,
                FlatStyle = btn1.FlatStyle,
                Text = pItem.GetText(_MsgBox.AllowButtonShortCut),
                Image = pItem.Image,
                TextImageRelation = pItem.Image != null ? TextImageRelation.ImageBeforeText : TextImageRelation.Overlay,
                DialogResult = pItem.DialogResult,
                UseMnemonic = _MsgBox.AllowButtonShortCut
            };
            return vButton;
        }

        /// <summary>
        /// Pixels and ScreenPercent are returned as they are, and MaxWidth/MaxHeight are not
        /// applied to them. In AutoSize, with no max on a 1920-wide area, the wrap width is 1280 -
        /// 48 (icon) - 40 = 1192; 600-pixel-wide text then gives max(buttons, 600 + 48 + 40) = 688.
        /// </summary>
        private int GetSize(E_MessageSizeType pType, float pValue, int pMax, bool pWidth)
        {
            Rectangle vScreen = Screen.PrimaryScreen.WorkingArea;
            int vScreenSize = pWidth ? vScreen.Width : vScreen.Height;
            switch (pType)
            {
                case E_MessageSizeType.Pixels: return (int)pValue;
                case E_MessageSizeType.ScreenPercent: return (int)(vScreenSize * pValue / 100f);
            }
            int vButtonsWidth = pnlButtons.PreferredSize.Width;
            // The floor of 50 keeps the wrap width positive when a small max leaves little room.
            int vMaxText = (pMax > 0 ? pMax : vScreenSize * 2 / 3) - (pnlIcon.Visible ? pnlIcon.Width : 0) - 40;
            Size vText = TextRenderer.MeasureText(lblText.Text, lblText.Font, new Size(Math.Max(vMaxText, 50), 0), TextFormatFlags.WordBreak);
            int vResult = pWidth
                ? Math.Max(vButtonsWidth, vText.Width + (pnlIcon.Visible ? pnlIcon.Width : 0) + 40)
                : ssTitle.Height + pnlButtons.PreferredSize.Height + Math.Max(vText.Height, pnlIcon.Visible ? 48 : 0) + 40;
            // The fitted size is capped by the max when one is set, and otherwise by the primary
            // screen's working area.
            return pMax > 0 ? Math.Min(vResult, pMax) : Math.Min(vResult, vScreenSize);
        }

        /// <summary>
        /// ScreenPercent multiplies the primary working area's width or height, for example 25% of
        /// 1920 gives 480. Centring uses the owner's bounds, or the working area when there is no
        /// owner: on a 1920-wide area starting at 0, a 688-wide form gets 0 + (1920 - 688) / 2 =
        /// 616.
        /// </summary>
        private int GetLocation(E_MessageLocationType pType, float pValue, bool pLeft)
        {
            Rectangle vScreen = Screen.PrimaryScreen.WorkingArea;
            Rectangle vArea = (pType == E_MessageLocationType.CenterOwner && _MsgBox.OwnerForm != null) ? _MsgBox.OwnerForm.Bounds : vScreen;
            switch (pType)
            {
                case E_MessageLocationType.Pixels: return (int)pValue;
                case E_MessageLocationType.ScreenPercent: return (int)((pLeft ? vScreen.Width : vScreen.Height) * pValue / 100f);
            }
            return pLeft ? vArea.Left + (vArea.Width - Width) / 2 : vArea.Top + (vArea.Height - Height) / 2;
        }

        /// <summary>
        /// A new form with the same styles (message, icon, container, title strip and button
        /// template) for the same message box.
        /// </summary>
        public object Clone()
        {
            // The constructor rebuilds the layout, and only style values are copied over. The
            // listed buttons are not copied because OnLoad makes them again from the box.
            frmMsg vClone = new frmMsg(_MsgBox);
            CopyStyle(lblText, vClone.lblText);
            CopyStyle(btn1, vClone.btn1);
            CopyStyle(pnlIcon, vClone.pnlIcon);
            CopyStyle(pnlContainer, vClone.pnlContainer);
            CopyStyle(ssTitle, vClone.ssTitle);
            // CopyStyle copies only font, colours and padding, so the button template's caption,
            // look and size are copied here.
            vClone.btn1.Text = btn1.Text;
            vClone.btn1.FlatStyle = btn1.FlatStyle;
            vClone.btn1.Size = btn1.Size;
            vClone.btn1.MinimumSize = btn1.MinimumSize;
            vClone.lblText.TextAlign = lblText.TextAlign;
            vClone.pnlIcon.Width = pnlIcon.Width;
            vClone.Font = Font;
            vClone.BackColor = BackColor;
            return vClone;
        }

        /// <summary>
        /// The target gets the same Font object as the source, not a copy.
        /// </summary>
        private static void CopyStyle(Control pFrom, Control pTo)
        {
            pTo.Font = pFrom.Font;
            pTo.ForeColor = pFrom.ForeColor;
            pTo.BackColor = pFrom.BackColor;
            pTo.Padding = pFrom.Padding;
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;


namespace SelbeBex.HeroMessageBox
{
	/// <summary>
	/// Message Box
	/// </summary>
	public class HMessageBox : IDisposable, ICloneable
	{
		#region Variables
		
		//Styles
		private Panel _IconPanelStyle;
		private Label _MessageLabelStyle;
		private Button _DefaultButtonStyle;
		private Panel _MessagePanelStyle;
		private StatusStrip _TitleStatusStripStyle;
		
		//Message Form
		private frmMsg _MessageForm;

		//Message result
		public DialogResult LatestMessageResult;

		private string _Text = "";
		private string _Title = "";

		#endregion

		/// <summary>
		/// Create a message instance
		/// </summary>
		public HMessageBox()
		{
			Initialize();
		}

		/// <summary>
		/// Initialize properties
		/// </summary>
		protected virtual void Initialize()
		{
			// Initialize is virtual and may run again, so an existing form is disposed before it
			// is replaced.
			if (_MessageForm != null)
				_MessageForm.Dispose();
			_MessageForm = new frmMsg(this);

			//Get default styles
			_MessageLabelStyle = MessageForm.lblText;
			_DefaultButtonStyle = MessageForm.btn1;
			_IconPanelStyle = MessageForm.pnlIcon;
			_MessagePanelStyle = MessageForm.pnlContainer;
			_TitleStatusStripStyle = MessageForm.ssTitle;

			this.HighLightTitleBackColor = Color.DarkOrange;
			this.ShadowSize = 7f;
			this.BorderSize = 1;
			this.BorderColor = Color.DodgerBlue;
			this.HighLightBorderColor = Color.DarkOrange;

			this.OwnerForm = null;
			this.ShowOwnerTransparenceCover = true;
			this.TransparenceCoverBackColorGradient1 = Color.LightGray;
			this.TransparenceCoverBackColorGradient2 = Color.LightBlue;
			this.TransparenceCoverBackColorGradientAngle = 45f;
			this.ShowReduceToIconButton = false;
			this.ShowCloseButton = false;
			this.Buttons = null;
			this.CancelButton = null;
			this.DefaultButton = null;
			this.MessageIcon = null;
			this.HighLightBlinkInterval = 75;
			this.FitToSizeMessageText = false;
			this.LeftType = E_MessageLocationType.CenterOwner;
			this.LeftValue = 15f;
			this.TopType = E_MessageLocationType.CenterOwner;
			this.TopValue = 15f;
			this.HeightType = E_MessageSizeType.AutoSize;
			this.HeightValue = 25f;
			this.WidthType = E_MessageSizeType.AutoSize;
			this.WidthValue = 70f;
			// A maximum of 0 is the starting value used while auto size is on.
			this.MaxWidth = 0;
			this.MaxHeight = 0;
			this.FitToSizeButtonText = false;
			this.AllowMoveMessage = true;
			this.AllowButtonShortCut = true;
			this.FitToSizeButtonMaxFontSize = 30f;
			this.FitToSizeButtonMinFontSize = 6f;
			this.FitToSizeMessageMaxFontSize = 30f;
			this.FitToSizeMessageMinFontSize = 6f;
		}

		/// <summary>
		/// Get or set allow button shortcut
		/// </summary>
		public bool AllowButtonShortCut { get; set; }

		/// <summary>
		/// Get or set allow move message
		/// </summary>
		public bool AllowMoveMessage { get; set; }

		/// <summary>
		/// When form is highlight, title bar will be show with this color.
		/// </summary>
		public Color HighLightTitleBackColor { get; set; }

		/// <summary>
		/// Shadow size
		/// </summary>
		public float ShadowSize { get; set; }

		/// <summary>
		/// Border size of border color. If &lt;1 then border color will not be seen.
		/// </summary>
		public int BorderSize { get; set; }

		/// <summary>
		/// Border color, border must be high than 0
		/// </summary>
		public Color BorderColor { get; set; }

		/// <summary>
		/// When form is highlight, border will be show with this color.
		/// </summary>
		public Color HighLightBorderColor { get; set; }

		/// <summary>
		/// If Form is not nothingm message will always in top of it.
		/// </summary>
		public Form OwnerForm { get; set; }

		/// <summary>
		/// True for show transparence cover for Owner Form
		/// </summary>
		public bool ShowOwnerTransparenceCover { get; set; }

		/// <summary>
		/// Back Ground Gradient Color 1
		/// </summary>
		public Color TransparenceCoverBackColorGradient1 { get; set; }

		/// <summary>
		/// Back Ground Gradient Color 2
		/// </summary>
		public Color TransparenceCoverBackColorGradient2 { get; set; }

		/// <summary>
		/// Gradient angel
		/// </summary>
		public float TransparenceCoverBackColorGradientAngle { get; set; }

		/// <summary>
		/// Show reduce to icon button
		/// </summary>
		public bool ShowReduceToIconButton { get; set; }

		/// <summary>
		/// Show close button
		/// </summary>
		public bool ShowCloseButton { get; set; }

		/// <summary>
		/// Button list
		/// </summary>
		public System.Collections.Generic.List<HMessageBoxButton> Buttons { get; set; }

		/// <summary>
		/// Configure wich button will be trigger when Escape key is pressed.
		/// If null, message form can not be cancel by user.
		/// </summary>
		public HMessageBoxButton CancelButton { get; set; }

		/// <summary>
		/// Confoguretions wich button is default (focused on show for)
		/// </summary>
		public HMessageBoxButton DefaultButton { get; set; }

		/// <summary>
		/// Icon of message
		/// </summary>
		public System.Drawing.Image MessageIcon { get; set; }

		/// <summary>
		/// When message is highlight, how this time in milliseconds to blink.
		/// </summary>
		public int HighLightBlinkInterval { get; set; }

		/// <summary>
		/// Set if message text can or not change size to fit control size
		/// </summary>
		public bool FitToSizeMessageText { get; set; }

		/// <summary>
		/// Set maximum message text font size on fit to size true.
		/// </summary>
		public float FitToSizeMessageMaxFontSize { get; set; }

		/// <summary>
		/// Set minimum message text font size on fit to size true.
		/// </summary>
		public float FitToSizeMessageMinFontSize { get; set; }

		/// <summary>
		/// What type of location method left will be use
		/// </summary>
		public E_MessageLocationType LeftType { get; set; }

		/// <summary>
		/// Left content, can be a value to assignment or move distance between two edges.
		/// </summary>
		public float LeftValue { get; set; }

		/// <summary>
		/// What type of location method top will be use
		/// </summary>
		public E_MessageLocationType TopType { get; set; }

		/// <summary>
		/// Top content, can be a value to assignment or move distance between two edges.
		/// </summary>
		public float TopValue { get; set; }

		/// <summary>
		/// What type of size method height will be use
		/// </summary>
		public E_MessageSizeType HeightType { get; set; }

		/// <summary>
		/// Height content, can be a value to assignment or distance to parent edge.
		/// </summary>
		public float HeightValue { get; set; }

		/// <summary>
		/// What type of size method width will be use
		/// </summary>
		public E_MessageSizeType WidthType { get; set; }
		
		/// <summary>
		/// Width content, can be a value to assignment or distance to parent edge.
		/// </summary>
		public float WidthValue { get; set; }
		
		/// <summary>
		/// If width size type is auto size then use this maximum.
		/// </summary>
		public int MaxWidth { get; set; }
		
		/// <summary>
		/// If height type is auto size then use this maximum.
		/// </summary>
		public int MaxHeight { get; set; }

		/// <summary>
		/// Set if button text can or not change size to fit control size
		/// </summary>
		public bool FitToSizeButtonText { get; set; }

		/// <summary>
		/// Set maximum button text font size on fit to size true.
		/// </summary>
		public float FitToSizeButtonMaxFontSize { get; set; }

		/// <summary>
		/// Set minimum button text font size on fit to size true.
		/// </summary>
		public float FitToSizeButtonMinFontSize { get; set; }

		/// <summary>
		/// Style to icon panel
		/// </summary>
		public Panel IconPanelStyle
		{
			get
			{
				return _IconPanelStyle;
			}
		}

		/// <summary>
		/// Style to message label
		/// </summary>
		public Label MessageLabelStyle
		{
			get
			{
				return _MessageLabelStyle;
			}
		}

		/// <summary>
		/// Style to button
		/// </summary>
		public Button ButtonsStyle
		{
			get
			{
				return _DefaultButtonStyle;
			}
		}

		/// <summary>
		/// Style to message body panel
		/// </summary>
		public Panel MessagePanelStyle
		{
			get
			{
				return _MessagePanelStyle;
			}
		}

		/// <summary>
		/// Style to title bar strip
		/// </summary>
		public StatusStrip TitleStatusStripStyle
		{
			get
			{
				return _TitleStatusStripStyle;
			}
		}

		/// <summary>
		/// Custom form for message
		/// </summary>
		public frmMsg MessageForm
		{
			get
			{
				return _MessageForm;
			}
			internal set
			{
				_MessageForm = value;
			}
		}

		/// <summary>
		/// Message content
		/// </summary>
		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				_Text = value;
			}
		}

		/// <summary>
		/// Title content
		/// </summary>
		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
			}
		}

		/// <summary>
		/// Show message box
		/// </summary>
		public DialogResult Show(
			Form pOwnerForm,
			string pMessage,
			string pTitle,
			System.Collections.Generic.List<HMessageBoxButton> pButtons,
			Image pMessageIcon,
			HMessageBoxButton pDefaultButton,
			HMessageBoxButton pCancelButton,
			bool pShowReduceToIconButton,
			bool pShowCloseButton)
		{

			try
			{
				// A hidden owner is dropped, so the dialog opens as an unowned window shown in the
				// taskbar instead of being parented to a form the user cannot see.
				if (pOwnerForm != null)
				{
					if (pOwnerForm.Visible == false)
					{
						pOwnerForm = null;
					}
				}

				// Every call works on a clone, so the per-call owner, text, buttons and icon never
				// change this instance's settings and later calls start from the same defaults.
				HMessageBox tMB = (HMessageBox)this.Clone();
				tMB.OwnerForm = pOwnerForm;
				tMB.Text = pMessage;
				tMB.Title = pTitle;
				tMB.Buttons = pButtons;
				tMB.MessageIcon = pMessageIcon;
				tMB.DefaultButton = pDefaultButton;
				tMB.CancelButton = pCancelButton;
				tMB.ShowReduceToIconButton = pShowReduceToIconButton;
				tMB.ShowCloseButton = pShowCloseButton;
				tMB.DoShowMessageForm();

				// The result is read before Dispose releases the clone's form, then copied to this
				// instance so LatestMessageResult here reflects the last Show call.
				DialogResult tResult = tMB.LatestMessageResult;
				tMB.Dispose();
				LatestMessageResult = tResult;

				return tResult;
			}
			catch (Exception ex)
			{
				// Rethrowing with "throw ex" resets the stack trace to this method.
				throw ex;
			}
		}
		
		/// <summary>
		/// Show form in current thread
		/// </summary>
		internal void DoShowMessageForm()
		{
			try
			{
				if (OwnerForm != null)
				{
					// Calls from a worker thread are marshalled onto the owner's UI thread; the
					// re-entered call sets LatestMessageResult on this same instance, so the
					// caller still reads it afterwards.
					if (OwnerForm.InvokeRequired)
					{
						MethodInvoker tDel = new MethodInvoker(DoShowMessageForm);
						OwnerForm.Invoke(tDel);
					}
					else
					{
						try
						{
							// A minimized owner may not be visible, so the dialog gets its own
							// taskbar entry to stay reachable; otherwise it follows the owner, and
							// an MDI child never gives it one.
							if (OwnerForm.WindowState == FormWindowState.Minimized)
							{
								MessageForm.ShowInTaskbar = true;
							}
							else
							{
								MessageForm.ShowInTaskbar = OwnerForm.IsMdiChild == false && OwnerForm.ShowInTaskbar;
							}
						}
						catch
						{
						}
						// ShowDialog blocks until the form closes, and the result is stored for
						// Show to return.
						LatestMessageResult = MessageForm.ShowDialog();
					}
				}
				else
				{
					MessageForm.ShowInTaskbar = true;
					LatestMessageResult = MessageForm.ShowDialog();
				}

			}
			catch
			{
				throw;
			}
		}
		
		/// <summary>
		/// Show message.
		/// </summary>
		public DialogResult Show()
		{
			// Form.ActiveForm can be null when the application has no active form; the dialog then
			// shows without an owner.
			return Show(Form.ActiveForm);
		}

		/// <summary>
		/// Show message with custom message.
		/// </summary>
		public DialogResult Show(string pMessage)
		{
			return Show(Form.ActiveForm, pMessage);
		}

		/// <summary>
		/// Show message with custom message and title.
		/// </summary>
		public DialogResult Show(string pMessage, string pTitle)
		{
			return Show(Form.ActiveForm, pMessage, pTitle);
		}

		/// <summary>
		/// Show message over owner form.
		/// </summary>
		public DialogResult Show(Form pOwnerForm)
		{
			return Show(pOwnerForm, _Text, _Title);
		}

		/// <summary>
		/// Show message with custom message.
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage)
		{
			return Show(pOwnerForm, pMessage, _Title);
		}

		/// <summary>
		/// Show message with custom message and title.
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle)
		{
			// Uses this instance's stored buttons, icon, default and cancel buttons and title-bar
			// button flags.
			return Show(pOwnerForm, pMessage, pTitle, this.Buttons, this.MessageIcon, this.DefaultButton, this.CancelButton, this.ShowReduceToIconButton, this.ShowCloseButton);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons)
		{
			return Show(Form.ActiveForm, pMessage, pTitle, pButtons);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
		{
			return Show(Form.ActiveForm, pMessage, pTitle, pButtons, pIcon);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon, MessageBoxDefaultButton pDefaultButton)
		{
			return Show(Form.ActiveForm, pMessage, pTitle, pButtons, pIcon, pDefaultButton);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons)
		{
			return Show(pOwnerForm, pMessage, pTitle, pButtons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
		{
			return Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon)
		{
			return Show(Form.ActiveForm, pMessage, pTitle, pButtons, pIcon, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon)
		{
			return Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon, MessageBoxDefaultButton pDefaultButton)
		{
			try
			{
				Image tImg = null;
				// Stop, Error and Hand share one enum value, as do Information and Asterisk, and
				// Warning and Exclamation, so each case covers its aliases. Unlisted values leave
				// no icon.
				switch (pIcon)
				{
					case MessageBoxIcon.Hand:
						tImg = SystemIcons.Error.ToBitmap();
						break;
					case MessageBoxIcon.Asterisk:
						tImg = SystemIcons.Information.ToBitmap();
						break;
					case MessageBoxIcon.Question:
						tImg = SystemIcons.Question.ToBitmap();
						break;
					case MessageBoxIcon.Exclamation:
						tImg = SystemIcons.Warning.ToBitmap();
						break;
					case MessageBoxIcon.None:
						break;
				}

				return Show(pOwnerForm, pMessage, pTitle, pButtons, tImg, pDefaultButton);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Show message using standar .NET Message Box parameters
		/// </summary>
		public DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon, MessageBoxDefaultButton pDefaultButton)
		{
			try
			{
				System.Collections.Generic.List<HMessageBoxButton> tNewButtons = new System.Collections.Generic.List<HMessageBoxButton>();

				HMessageBoxButton tDefaultButton = null;
				HMessageBoxButton tCancelButton = null;

				// Buttons are added in reverse reading order (for YesNo, No first and Yes last),
				// so the last list entry is the first standard button. An unlisted value leaves
				// the list empty.
				switch (pButtons)
				{
					case MessageBoxButtons.AbortRetryIgnore:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Ignore));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Retry));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Abort));
						break;

					case MessageBoxButtons.OK:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.OK));
						break;

					case MessageBoxButtons.OKCancel:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Cancel));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.OK));
						// Cancel is always index 0 whenever it exists, so Escape maps to it; YesNo
						// and AbortRetryIgnore get no cancel button.
						tCancelButton = tNewButtons[0];
						break;

					case MessageBoxButtons.RetryCancel:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Cancel));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Retry));
						tCancelButton = tNewButtons[0];
						break;

					case MessageBoxButtons.YesNo:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.No));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Yes));
						break;

					case MessageBoxButtons.YesNoCancel:
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Cancel));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.No));
						tNewButtons.Add(new HMessageBoxButton(DialogResult.Yes));
						tCancelButton = tNewButtons[0];
						break;
				}

				// Indices count back from the end because of the reversed order: with three
				// buttons, Button2 picks index 1. If there are fewer buttons than the requested
				// position, no default button is set.
				switch (pDefaultButton)
				{
					case MessageBoxDefaultButton.Button1:
						if (tNewButtons.Count >= 1)
							tDefaultButton = tNewButtons[tNewButtons.Count - 1];
						break;
					case MessageBoxDefaultButton.Button2:
						if (tNewButtons.Count >= 2)
							tDefaultButton = tNewButtons[tNewButtons.Count - 2];
						break;
					case MessageBoxDefaultButton.Button3:
						if (tNewButtons.Count >= 3)
							tDefaultButton = tNewButtons[tNewButtons.Count - 3];
						break;
				}

				// The title-bar button flags come from this instance, since the standard message
				// box parameters have no equivalent.
				return Show(pOwnerForm, pMessage, pTitle, tNewButtons, pIcon, tDefaultButton, tCancelButton, this.ShowReduceToIconButton, this.ShowCloseButton);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#region IDisposable Support
		/// <summary>
		/// Dispose message
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Dispose can run more than once; the second call finds a null form and its
				// exception is swallowed.
				_MessageForm.Dispose();
				_MessageForm = null;
			}
			catch
			{
			}
		}
		#endregion

		/// <summary>
		/// Clone message box to another
		/// </summary>
		public object Clone()
		{
			try
			{
				// MemberwiseClone shares the style controls and OwnerForm, so the form is cloned
				// separately and pointed back at the copy, which then closes into its own
				// LatestMessageResult.
				HMessageBox tMsgBox = (HMessageBox)MemberwiseClone();
				tMsgBox.MessageForm = (frmMsg)MessageForm.Clone();
				// The cloned form must point back at the copy rather than this instance, or the
				// result would be written to the original.
				tMsgBox.MessageForm._MsgBox = tMsgBox;

				if (Buttons != null)
				{
					// Buttons are copied one by one so the copy's list can be changed without
					// touching the original's. Each button is shallow, so Image is still shared.
					tMsgBox.Buttons = new System.Collections.Generic.List<HMessageBoxButton>();
					foreach (HMessageBoxButton tBtn in Buttons)
					{
						tMsgBox.Buttons.Add((HMessageBoxButton)tBtn.Clone());
					}
				}
				return tMsgBox;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}

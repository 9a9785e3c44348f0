using System;
using System.Drawing;
using System.Windows.Forms;


namespace SelbeBex.HeroMessageBox
{
	/// <summary>
	/// Messagebox buttons configations
	/// </summary>
	public class HMessageBoxButton : ICloneable
	{
		
		public HMessageBoxButton()
			: this("", DialogResult.None, null)
		{
		}

		public HMessageBoxButton(string pText, DialogResult pDialogResult)
			: this(pText, pDialogResult, null)
		{
		}

		public HMessageBoxButton(DialogResult pDialogResult)
		{
			// The caption is fetched from a shared string lookup based on the result value, not
			// given by the caller.
			this.Text = SelbeBex.Statics.StringConversions.GetSystemString(pDialogResult);
			this.DialogResult = pDialogResult;
			this.Image = null;
		}

		public HMessageBoxButton(string pText, DialogResult pDialogResult, Image pImage)
		{
			this.Text = pText;
			this.DialogResult = pDialogResult;
			this.Image = pImage;
		}

		/// <summary>
		/// Button caption
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Event in ok/cancel/abort/retry/ignore/yes/no click.
		/// </summary>
		public DialogResult DialogResult { get; set; }

		/// <summary>
		/// Image to show beside text
		/// </summary>
		public Image Image { get; set; }

		/// <summary>
		/// Get button text, checking if using shortcut
		/// </summary>
		/// <param name="pAllowShortCut"></param>
		public string GetText(bool pAllowShortCut)
		{
			try
			{
				if (pAllowShortCut)
				{
					return this.Text;
				}
				else
				{
					// Without shortcuts every "&" is removed, so a literal "&&" is dropped too; a
					// null Text throws here.
					return this.Text.Replace("&", "");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Clone button
		/// </summary>
		public object Clone()
		{
			// Shallow copy: the Image object stays shared with the original.
			return MemberwiseClone();
		}
	}
}

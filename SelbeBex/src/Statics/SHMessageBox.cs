/*
 * Gives the program a static entry point for message boxes. Every Show overload passes its
 * arguments unchanged to the single HMessageBox held in Style and returns the DialogResult from
 * that call. The overloads follow the shapes of the standard Windows Forms MessageBox.Show: owner
 * form, message, title, MessageBoxButtons, MessageBoxIcon and MessageBoxDefaultButton. Some
 * variants take an Image as the icon, and one takes a list of HMessageBoxButton. Because Style is
 * a public static field, replacing or changing it affects every later call from anywhere in the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SelbeBex.HeroMessageBox;

namespace SelbeBex.Statics
{
    public static class SHMessageBox
    {
        /// <summary>
        /// Created when the class is first used. Any code may assign a different instance, and all
        /// Show calls after that go to the new one.
        /// </summary>
        public static HMessageBox Style = new HMessageBox();
        /// <summary>
        /// Full overload: the caller supplies the button list and picks which of those buttons act
        /// as default and cancel. It also chooses whether the reduce-to-icon and close buttons are
        /// shown.
        /// </summary>
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, List<HMessageBoxButton> pButtons, Image pMessageIcon, HMessageBoxButton pDefaultButton, HMessageBoxButton pCancelButton, bool pShowReduceToIconButton, bool pShowCloseButton)
        {
            try
            {
                return Style.Show(pOwnerForm, pMessage, pTitle, pButtons, pMessageIcon, pDefaultButton, pCancelButton, pShowReduceToIconButton, pShowCloseButton);
            }
            catch (Exception mbx)
            {
                throw mbx;
            }
        }

        /// <summary>
        /// This overload and those below return Style's result without inspecting it, so
        /// HMessageBox alone decides which DialogResult comes back.
        /// </summary>
        public static DialogResult Show()
        {
            return Style.Show();
        }
        public static DialogResult Show(string pMessage)
        {
            return Style.Show(pMessage);
        }
        public static DialogResult Show(string pMessage, string pTitle)
        {
            return Style.Show(pMessage, pTitle);
        }
        public static DialogResult Show(Form pOwnerForm)
        {
            return Style.Show(pOwnerForm);
        }
        public static DialogResult Show(Form pOwnerForm, string pMessage)
        {
            return Style.Show(pOwnerForm, pMessage);
        }
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle)
        {
            return Style.Show(pOwnerForm, pMessage, pTitle);
        }
        public static DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons)
        {
            return Style.Show(pMessage, pTitle, pButtons);
        }
        public static DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
        {
            return Style.Show(pMessage, pTitle, pButtons, pIcon);
        }
        public static DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon, MessageBoxDefaultButton pDefaultButton)
        {
            return Style.Show(pMessage, pTitle, pButtons, pIcon, pDefaultButton);
        }
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons)
        {
            return Style.Show(pOwnerForm, pMessage, pTitle, pButtons);
        }
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon)
        {
            return Style.Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon);
        }
        /// <summary>
        /// Image variants let a caller pass any picture instead of one of the MessageBoxIcon
        /// values.
        /// </summary>
        public static DialogResult Show(string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon)
        {
            return Style.Show(pMessage, pTitle, pButtons, pIcon);
        }
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon)
        {
            return Style.Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon);
        }
        /// <summary>
        /// Combines owner, buttons, a standard icon and a default button; exceptions from
        /// Style.Show reach the caller.
        /// </summary>
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, MessageBoxIcon pIcon, MessageBoxDefaultButton pDefaultButton)
        {
            try
            {
                return Style.Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon, pDefaultButton);
            }
            catch (Exception mbx)
            {
                throw mbx;
            }
        }
        /// <summary>
        /// Same as the overload above, but takes an Image as the icon.
        /// </summary>
        public static DialogResult Show(Form pOwnerForm, string pMessage, string pTitle, MessageBoxButtons pButtons, Image pIcon, MessageBoxDefaultButton pDefaultButton)
        {
            try
            {
                return Style.Show(pOwnerForm, pMessage, pTitle, pButtons, pIcon, pDefaultButton);
            }
            catch (Exception mbx)
            {
                throw mbx;
            }
        }
    }
}

using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines something that can be copied to and pasted from the clipboard.
    /// </summary>
    public interface IClipboardCopyPaste
    {
        /// <summary>
        /// Copies to the clipboard.
        /// </summary>
        /// <returns></returns>
        bool CopyToClipboard();

        /// <summary>
        /// Pastes from the clipboard.
        /// </summary>
        /// <param name="pSave"></param>
        /// <returns></returns>
        bool PasteFromClipboard(bool pSave);

        /// <summary>
        /// Returns True if a paste can be performed.
        /// </summary>
        /// <returns></returns>
        bool CanPaste();
    }
}

using System.Collections.Generic;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the info of a can to be dispensed.
    /// </summary>
    public interface IDispensingCanInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the current can.
        /// </summary>
        int CurrentCan { get; set; }

        /// <summary>
        /// Gets or sets the total number of cans.
        /// </summary>
        int TotalCan { get; set; }

        /// <summary>
        /// True if this is the last can.
        /// </summary>
        bool IsLastCan { get; }

        /// <summary>
        /// Gets or sets the can capacity in lt.
        /// </summary>
        int CanCapacityLt { get; set; }

        /// <summary>
        /// Gets the min required quantity in ml.
        /// </summary>
        double MinQtyRequiredMl { get; }

        /// <summary>
        /// Gets the max required quantity in ml.
        /// </summary>
        double MaxQtyRequiredMl { get; }

        /// <summary>
        /// Gets or sets the keys.
        /// </summary>
        List<string> Keys { get; set; }

        /// <summary>
        /// True if there are keys.
        /// </summary>
        bool HasKeys { get; }

        /// <summary>
        /// Gets or sets the selections.
        /// </summary>
        List<string> Selections { get; set; }

        /// <summary>
        /// True if there are selections.
        /// </summary>
        bool HasSelections { get; }

        /// <summary>
        /// Gets or sets the can code.
        /// </summary>
        string CanCode { get; set; }

        /// <summary>
        /// Gets or sets the can display name.
        /// </summary>
        string CanDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the red component of the display color.
        /// </summary>
        int DisplayColor_R { get; set; }

        /// <summary>
        /// Gets or sets the green component of the display color.
        /// </summary>
        int DisplayColor_G { get; set; }

        /// <summary>
        /// Gets or sets the blue component of the display color.
        /// </summary>
        int DisplayColor_B { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is a display color.
        /// </summary>
        bool HasDisplayColor { get; set; }

        /// <summary>
        /// Gets or sets the barcodes.
        /// </summary>
        string Barcodes { get; set; }

        /// <summary>
        /// Gets or sets the barcode list.
        /// </summary>
        List<string> BarcodeList { get; set; }

        /// <summary>
        /// Gets or sets the base display name.
        /// </summary>
        string BaseDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the base amount.
        /// </summary>
        IDispensingAmount BaseAmount { get; set; }

        /// <summary>
        /// Gets or sets the job number.
        /// </summary>
        string JobNumber { get; set; }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the purge alert is ignored.
        /// </summary>
        bool IgnorePurgeAlertEnabled { get; set; }
    }
}

/*
 * Holds what is known of a can to dispense, and what a colorant is called and looks like, raising
 * a property-change notification for fields as they are set. hDispensingCanInfo reaches back to
 * its can through Parent, which the can's Info setter assigns, to derive the smallest and largest
 * required volume of the can's items, or zero without a can or items. Its list properties never
 * hold null, and Clone gives the copy its own lists and base amount. BaseColorantInfo combines
 * code and description into the text used in association lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// What is known of a can to dispense: its place in the production, capacity, keys,
    /// selections, display name and colour, barcodes and base.
    /// </summary>
    public class hDispensingCanInfo : hNotifyPropertyChanged, IDispensingCanInfo
    {
        private int _CurrentCan;
        private int _TotalCan;
        private int _CanCapacityLt;
        private List<string> _Keys = new List<string>();
        private List<string> _Selections = new List<string>();
        private string _CanCode;
        private string _CanDisplayName;
        private int _DisplayColor_R;
        private int _DisplayColor_G;
        private int _DisplayColor_B;
        private bool _HasDisplayColor;
        private List<string> _BarcodeList = new List<string>();
        private string _BaseDisplayName;
        /// <summary>
        /// Starts as an empty amount, so BaseAmount can be read before one is assigned.
        /// </summary>
        private IDispensingAmount _BaseAmount = new hDispensingAmount();
        private string _JobNumber;
        private object _Tag;
        private bool _IgnorePurgeAlertEnabled;

        /// <summary>The can this info belongs to.</summary>
        public IDispensingCan Parent { get; set; }

        /// <summary>
        /// Both counters raise IsLastCan, which compares them.
        /// </summary>
        public int CurrentCan { get { return _CurrentCan; } set { if (value != _CurrentCan) { _CurrentCan = value; OnPropertyChanged("CurrentCan"); OnPropertyChanged("IsLastCan"); } } }
        public int TotalCan { get { return _TotalCan; } set { if (value != _TotalCan) { _TotalCan = value; OnPropertyChanged("TotalCan"); OnPropertyChanged("IsLastCan"); } } }
        /// <summary>
        /// True once the current can reaches the total: can 3 of 3 is last, 2 of 3 is not, and with
        /// both at zero it is true.
        /// </summary>
        public bool IsLastCan { get { return _CurrentCan >= _TotalCan; } }
        public int CanCapacityLt { get { return _CanCapacityLt; } set { if (value != _CanCapacityLt) { _CanCapacityLt = value; OnPropertyChanged("CanCapacityLt"); } } }

        /// <summary>The smallest required amount of the can's items.</summary>
        public double MinQtyRequiredMl { get { return Parent != null && Parent.Count > 0 ? Parent.Min(item => item.Amount.RequiredAmount.Ml) : 0; } }

        /// <summary>The largest required amount of the can's items.</summary>
        public double MaxQtyRequiredMl { get { return Parent != null && Parent.Count > 0 ? Parent.Max(item => item.Amount.RequiredAmount.Ml) : 0; } }

        /// <summary>
        /// A null list is replaced by an empty one, so HasKeys and HasSelections can count without
        /// a null check. There is no equality test, so each set raises notifications, while adding
        /// to the returned list directly raises nothing.
        /// </summary>
        public List<string> Keys { get { return _Keys; } set { _Keys = value ?? new List<string>(); OnPropertyChanged("Keys"); OnPropertyChanged("HasKeys"); } }
        public bool HasKeys { get { return _Keys.Count > 0; } }
        public List<string> Selections { get { return _Selections; } set { _Selections = value ?? new List<string>(); OnPropertyChanged("Selections"); OnPropertyChanged("HasSelections"); } }
        public bool HasSelections { get { return _Selections.Count > 0; } }
        public string CanCode { get { return _CanCode; } set { if (value != _CanCode) { _CanCode = value; OnPropertyChanged("CanCode"); } } }
        public string CanDisplayName { get { return _CanDisplayName; } set { if (value != _CanDisplayName) { _CanDisplayName = value; OnPropertyChanged("CanDisplayName"); } } }
        public int DisplayColor_R { get { return _DisplayColor_R; } set { if (value != _DisplayColor_R) { _DisplayColor_R = value; OnPropertyChanged("DisplayColor_R"); } } }
        public int DisplayColor_G { get { return _DisplayColor_G; } set { if (value != _DisplayColor_G) { _DisplayColor_G = value; OnPropertyChanged("DisplayColor_G"); } } }
        public int DisplayColor_B { get { return _DisplayColor_B; } set { if (value != _DisplayColor_B) { _DisplayColor_B = value; OnPropertyChanged("DisplayColor_B"); } } }
        /// <summary>
        /// HasDisplayColor is set independently of R, G and B, which are stored without range
        /// checks.
        /// </summary>
        public bool HasDisplayColor { get { return _HasDisplayColor; } set { if (value != _HasDisplayColor) { _HasDisplayColor = value; OnPropertyChanged("HasDisplayColor"); } } }

        /// <summary>The barcodes as one text, separated by ';'.</summary>
        public string Barcodes
        {
            // Joins the list with ';' and adds no trailing separator.
            get { return string.Join(";", _BarcodeList); }
            // Empty parts are dropped: "A;;B;" becomes the list A, B and reads back as "A;B". Null
            // or empty text clears the list. Going through BarcodeList raises that notification
            // before Barcodes.
            set { BarcodeList = string.IsNullOrEmpty(value) ? new List<string>() : value.Split(';').Where(item => item.Length > 0).ToList(); OnPropertyChanged("Barcodes"); }
        }

        /// <summary>
        /// Setting the list directly does not raise Barcodes, even though the joined text changes.
        /// </summary>
        public List<string> BarcodeList { get { return _BarcodeList; } set { _BarcodeList = value ?? new List<string>(); OnPropertyChanged("BarcodeList"); } }
        public string BaseDisplayName { get { return _BaseDisplayName; } set { if (value != _BaseDisplayName) { _BaseDisplayName = value; OnPropertyChanged("BaseDisplayName"); } } }
        /// <summary>
        /// A notification is raised only when a different object is assigned; changes inside the
        /// amount are not reported here.
        /// </summary>
        public IDispensingAmount BaseAmount { get { return _BaseAmount; } set { if (value != _BaseAmount) { _BaseAmount = value; OnPropertyChanged("BaseAmount"); } } }
        public string JobNumber { get { return _JobNumber; } set { if (value != _JobNumber) { _JobNumber = value; OnPropertyChanged("JobNumber"); } } }
        public object Tag { get { return _Tag; } set { _Tag = value; OnPropertyChanged("Tag"); } }
        public bool IgnorePurgeAlertEnabled { get { return _IgnorePurgeAlertEnabled; } set { if (value != _IgnorePurgeAlertEnabled) { _IgnorePurgeAlertEnabled = value; OnPropertyChanged("IgnorePurgeAlertEnabled"); } } }

        /// <summary>A copy with its own lists.</summary>
        public virtual hDispensingCanInfo Clone()
        {
            // MemberwiseClone shares Parent and Tag with the source; the can's Info setter
            // reassigns Parent when the clone is given to a new can.
            var res = (hDispensingCanInfo)MemberwiseClone();
            res._Keys = new List<string>(_Keys);
            res._Selections = new List<string>(_Selections);
            res._BarcodeList = new List<string>(_BarcodeList);
            // A null base amount stays null in the copy.
            res._BaseAmount = (IDispensingAmount)_BaseAmount?.Clone();
            return res;
        }
    }

    /// <summary>
    /// A colorant as a dispensing item names it: id, code, description, specific weight,
    /// barcode and display colour.
    /// </summary>
    public class BaseColorantInfo : hNotifyPropertyChanged, IColorantInfo
    {
        private int _ColorantID;
        private string _ColorantCode;
        private string _ColorantDescription;
        private double _ColorantSW;
        private string _ColorantBarcode;
        private string _ExtCodes;
        private int _DisplayColor_R;
        private int _DisplayColor_G;
        private int _DisplayColor_B;

        public int ColorantID { get { return _ColorantID; } set { if (value != _ColorantID) { _ColorantID = value; OnPropertyChanged("ColorantID"); } } }
        /// <summary>
        /// Code and description both feed ColorantFullAssociationString, so a change to either
        /// raises it too.
        /// </summary>
        public string ColorantCode { get { return _ColorantCode; } set { if (value != _ColorantCode) { _ColorantCode = value; OnPropertyChanged("ColorantCode"); OnPropertyChanged("ColorantFullAssociationString"); } } }
        public string ColorantDescription { get { return _ColorantDescription; } set { if (value != _ColorantDescription) { _ColorantDescription = value; OnPropertyChanged("ColorantDescription"); OnPropertyChanged("ColorantFullAssociationString"); } } }
        public double ColorantSW { get { return _ColorantSW; } set { if (value != _ColorantSW) { _ColorantSW = value; OnPropertyChanged("ColorantSW"); } } }
        public string ColorantBarcode { get { return _ColorantBarcode; } set { if (value != _ColorantBarcode) { _ColorantBarcode = value; OnPropertyChanged("ColorantBarcode"); } } }
        public string ExtCodes { get { return _ExtCodes; } set { if (value != _ExtCodes) { _ExtCodes = value; OnPropertyChanged("ExtCodes"); } } }
        public int DisplayColor_R { get { return _DisplayColor_R; } set { if (value != _DisplayColor_R) { _DisplayColor_R = value; OnPropertyChanged("DisplayColor_R"); } } }
        public int DisplayColor_G { get { return _DisplayColor_G; } set { if (value != _DisplayColor_G) { _DisplayColor_G = value; OnPropertyChanged("DisplayColor_G"); } } }
        public int DisplayColor_B { get { return _DisplayColor_B; } set { if (value != _DisplayColor_B) { _DisplayColor_B = value; OnPropertyChanged("DisplayColor_B"); } } }

        /// <summary>Code and description, as the association lists show them.</summary>
        public string ColorantFullAssociationString
        {
            // With a null or empty description only the code is shown; otherwise code and
            // description are joined by " - ", as in "C1 - White", and a null code with a
            // description gives " - White".
            get { return string.IsNullOrEmpty(_ColorantDescription) ? _ColorantCode : _ColorantCode + " - " + _ColorantDescription; }
        }
    }
}

/*
 * Holds which colorant is loaded in one canister: its ID, code, description, specific weight (SW),
 * extra codes, display colour and barcode, and persists it as XML. Each setter raises change
 * notifications only when the value differs, and the OnPropertyChanged override adds the
 * IsAssociated/IsNotAssociated notices when the ID or code changes. Initialize must run first,
 * because it stores the owning canister, gets the logger and derives the file name and path. After
 * that, SetAssociation or FromXElement fill the fields, and Reset clears them. The full
 * SetAssociation and Reset also tell the owning canister that its "Association" changed.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public class hCanisterAssociation : hStorableBaseItem, ICanisterAssociation
    {
        /// <summary>
        /// Owning canister, set by Initialize or the Parent setter; Reset, Initialize and
        /// ToXElement dereference it, so it must be set before they run.
        /// </summary>
        private ICanister _Parent;
        public ICanister Parent
        {
            set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
            get
            {
                return _Parent;
            }
        }

        /// <summary>
        /// Zero (or any value ≤ 0) together with an empty code is what IsNotAssociated treats as
        /// "no colorant".
        /// </summary>
        private int _ColorantID = 0;
        public int ColorantID
        {
            set
            {
                if (value != _ColorantID)
                {
                    _ColorantID = value;
                    OnPropertyChanged("ColorantID");
                }
            }
            get
            {
                return _ColorantID;
            }
        }

        /// <summary>
        /// Starts as "" rather than null so a fresh instance reads as not associated in
        /// IsNotAssociated.
        /// </summary>
        private string _ColorantCode = "";
        public string ColorantCode
        {
            set
            {
                if (value != _ColorantCode)
                {
                    _ColorantCode = value;
                    OnPropertyChanged("ColorantCode");
                    // The combined display string depends on code and description, so it is
                    // re-announced from both setters; the IsAssociated notices come from the
                    // OnPropertyChanged override.
                    OnPropertyChanged("ColorantFullAssociationString");
                }
            }
            get
            {
                return _ColorantCode;
            }
        }

        private string _ColorantDescription = "";
        public string ColorantDescription
        {
            set
            {
                if (value != _ColorantDescription)
                {
                    _ColorantDescription = value;
                    OnPropertyChanged("ColorantDescription");
                    OnPropertyChanged("ColorantFullAssociationString");
                }
            }
            get
            {
                return _ColorantDescription;
            }
        }


        /// <summary>
        /// Built on demand, never stored. Example: code "K1", description "Black" gives "K1 -
        /// Black"; description "k1" gives just "K1"; an unassociated instance gives "".
        /// </summary>
        public string ColorantFullAssociationString
        {
            get
            {
                string lString = "";
                if (IsAssociated)
                {
                    lString = this.ColorantCode;
                    // The description is appended only when it is non-empty and is not the same
                    // text as the code, ignoring case, so the code is never shown twice.
                    if (ColorantDescription != null && ColorantDescription != "" && !(this.ColorantCode.Equals(ColorantDescription, StringComparison.OrdinalIgnoreCase)))
                    {
                        lString += " - " + ColorantDescription;
                    }
                }
                else
                {
                    lString = "";
                }
                return lString;
            }

        }

        /// <summary>
        /// Defaults to 1, and Reset and the short SetAssociation overloads return it to 1.
        /// </summary>
        private double _ColorantSW = 1;
        public double ColorantSW
        {
            set
            {
                // Negative values are dropped without error and the previous SW is kept. For
                // example, setting -2 when it is 1 leaves it at 1 and raises no notification.
                if (value != _ColorantSW && value >= 0)
                {
                    _ColorantSW = value;
                    OnPropertyChanged("ColorantSW");
                }
            }
            get
            {
                return _ColorantSW;
            }
        }


        /// <summary>
        /// Semicolon-separated list; ExtCodesArray is a split/join view over this same string.
        /// </summary>
        private string _ExtCodes = "";
        public string ExtCodes
        {
            set
            {
                if (value != _ExtCodes)
                {
                    _ExtCodes = value;
                    OnPropertyChanged("ExtCodes");
                    OnPropertyChanged("ExtCodesArray");
                }
            }
            get
            {
                return _ExtCodes;
            }
        }

        /// <summary>
        /// Getter: "A;B" gives ["A","B"]; a null or empty string gives null, not an empty array, so
        /// callers must check for null.
        /// </summary>
        public string[] ExtCodesArray
        {
            get
            {
                try
                {
                    string[] lArray = null;
                    if (_ExtCodes != null && _ExtCodes != "")
                    {
                        lArray = _ExtCodes.Split(new char[] { ';' });
                    }
                    return lArray;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    string lString = "";
                    if (value != null)
                    {
                        for (int i = 0; i < value.Length; i++)
                        {
                            if (lString != "")
                            {
                                lString += ";";
                            }
                            lString += value[i];
                        }
                    }
                    // Goes through the ExtCodes setter, not the field, so both ExtCodes and
                    // ExtCodesArray notifications fire. A null array stores "".
                    this.ExtCodes = lString;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// True only when the ID is ≤ 0 and the code is exactly "". For example, ID 0 with code ""
        /// is not associated, but ID 0 with code "W" counts as associated.
        /// </summary>
        public bool IsNotAssociated
        {
            get
            {
                return (_ColorantID <= 0 && !(_ColorantCode != ""));
            }
        }

        public bool IsAssociated
        {
            get
            {
                return !IsNotAssociated;
            }
        }

        #region IHasDisplayColor
        /// <summary>
        /// A colour exists only when all three channels are ≥ 0; -1 in any channel means "no
        /// colour".
        /// </summary>
        public bool ExistsDisplayColor
        {
            get
            {
                try
                {
                    return (_DisplayColor_R >= 0 && _DisplayColor_G >= 0 && _DisplayColor_B >= 0);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    // Turning the colour on keeps an existing colour and only fills in white
                    // (255,255,255) when there is none. Turning it off sets all channels to -1.
                    if (value == true)
                    {
                        if (this.ExistsDisplayColor == false)
                        {
                            this.DisplayColor_R = 255;
                            this.DisplayColor_G = 255;
                            this.DisplayColor_B = 255;
                        }
                    }
                    else
                    {
                        DisplayColor_R = -1;
                        DisplayColor_G = -1;
                        DisplayColor_B = -1;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// -1 is the "no colour" marker used by ExistsDisplayColor.
        /// </summary>
        private int _DisplayColor_B = -1;
        public int DisplayColor_B
        {
            set
            {
                if (value != _DisplayColor_B)
                {
                    _DisplayColor_B = value;
                    OnPropertyChanged("DisplayColor_B");
                    // Each channel change also re-announces ExistsDisplayColor, because that flag
                    // is derived from the channels.
                    OnPropertyChanged("ExistsDisplayColor");
                }
            }
            get
            {
                return _DisplayColor_B;
            }
        }
        private int _DisplayColor_G = -1;
        public int DisplayColor_G
        {
            set
            {
                if (value != _DisplayColor_G)
                {
                    _DisplayColor_G = value;
                    OnPropertyChanged("DisplayColor_G");
                    OnPropertyChanged("ExistsDisplayColor");
                }
            }
            get
            {
                return _DisplayColor_G;
            }
        }
        private int _DisplayColor_R = -1;
        public int DisplayColor_R
        {
            set
            {
                if (value != _DisplayColor_R)
                {
                    _DisplayColor_R = value;
                    OnPropertyChanged("DisplayColor_R");
                    OnPropertyChanged("ExistsDisplayColor");
                }
            }
            get
            {
                return _DisplayColor_R;
            }
        }
        #endregion

        private string _ColorantBarcode = "";
        public string ColorantBarcode
        {
            set
            {
                if (_ColorantBarcode != value)
                {
                    _ColorantBarcode = value;
                    OnPropertyChanged("ColorantBarcode");
                }
            }
            get
            {
                return _ColorantBarcode;
            }
        }

        public void Reset()
        {
            Reset(false);
        }

        /// <summary>
        /// With pSetLevelEmpty true, it first empties the canister level in the parent's LocalData
        /// and saves it. A failure there is only logged, so the association is still cleared.
        /// </summary>
        public void Reset(bool pSetLevelEmpty)
        {
            try
            {
                if (pSetLevelEmpty == true)
                {
                    try
                    {
                        _Parent.LocalData.SetLevelEmpty();
                        _Parent.LocalData.Save();
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
                // Properties are cleared through their setters so that listeners see each change.
                this.ColorantCode = "";
                this.ColorantDescription = "";
                this.ColorantID = 0;
                this.ColorantSW = 1;
                this.ExtCodes = "";
                this.ExistsDisplayColor = false;
                this.ColorantBarcode = "";
                this.DisplayColor_R = 255;
                this.DisplayColor_G = 255;
                this.DisplayColor_B = 255;
                // The owning canister is notified through a cast to hCanister. Any failure, such
                // as another ICanister type or a null parent, is swallowed.
                try
                {
                    ((hCanister)(_Parent)).OnPropertyChanged("Association");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The short overloads pass an empty code and description and SW 1.0. They leave ExtCodes,
        /// display colour and barcode untouched and do not notify the parent canister.
        /// </summary>
        public void SetAssociation(int pColorantID)
        {
            SetAssociation(pColorantID, "");
        }

        public void SetAssociation(int pColorantID, string pColorantCode)
        {
            SetAssociation(pColorantID, pColorantCode, "", 1.00d);
        }

        public void SetAssociation(int pColorantID, string pColorantCode, string pColorantDescription, double pColorantSW)
        {
            try
            {
                // ID is set before code, so the IsAssociated notices fire after each of the two
                // steps.
                this.ColorantID = pColorantID;
                this.ColorantCode = pColorantCode;
                this.ColorantDescription = pColorantDescription;
                this.ColorantSW = pColorantSW;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies every colorant field from the info object, unlike the short overloads, and then
        /// notifies the parent canister. A null argument is logged and rethrown.
        /// </summary>
        public void SetAssociation(IColorantInfo pColorantInfo)
        {
            try
            {
                this.ColorantID = pColorantInfo.ColorantID;
                this.ColorantCode = pColorantInfo.ColorantCode;
                this.ColorantDescription = pColorantInfo.ColorantDescription;
                this.ColorantSW = pColorantInfo.ColorantSW;
                this.ExtCodes = pColorantInfo.ExtCodes;
                this.DisplayColor_B = pColorantInfo.DisplayColor_B;
                this.DisplayColor_G = pColorantInfo.DisplayColor_G;
                this.DisplayColor_R = pColorantInfo.DisplayColor_R;
                this.ColorantBarcode = pColorantInfo.ColorantBarcode;
                try
                {
                    ((hCanister)(_Parent)).OnPropertyChanged("Association");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Must be called before the other members, because the logger used in their error paths is
        /// obtained here.
        /// </summary>
        public void Initialize(ICanister pParent)
        {
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
            try
            {
                _Parent = pParent;
                // The file name comes from the canister index plus one. For example, index 0 gives
                // "A1" followed by the base extension.
                FileName = "A" + (_Parent.Index + 1).ToString() + _FileExtension;
                this.FilePath = this._Parent.Parent.Parent.GetPathForSection(E_StorableItemSection.Settings, E_StorableItemSectionOwner.Canisters, true);
                _Log.DebugFormat("New instance: Association of canister {0}", (this._Parent.Index + 1));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }


        #region Serialization & Load
        /// <summary>
        /// Returns true only when every element was read. The explicit XElement casts to int or
        /// double throw on a missing element, and then it returns false, keeping the fields already
        /// assigned before the failure.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool result = false;
            try
            {
                XElement lContentForLocalName = pArgs;
                // Accepts either the element named ClassName itself or a container holding it as a
                // direct child.
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    lContentForLocalName = pArgs.Element(ClassName);
                }
                ColorantID = (int)lContentForLocalName.Element("ColorantID");
                // A string cast of a missing element yields null rather than throwing, so code,
                // description, barcode and extra codes can load as null.
                ColorantCode = (string)lContentForLocalName.Element("ColorantCode");
                ColorantDescription = (string)lContentForLocalName.Element("ColorantDescription");
                ColorantSW = (double)lContentForLocalName.Element("ColorantSW");
                DisplayColor_R = (int)lContentForLocalName.Element("DisplayColor_R");
                DisplayColor_G = (int)lContentForLocalName.Element("DisplayColor_G");
                DisplayColor_B = (int)lContentForLocalName.Element("DisplayColor_B");
                ColorantBarcode = (string)lContentForLocalName.Element("ColorantBarcode");
                ExtCodes = (string)lContentForLocalName.Element("ExtCodes");
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes the same element names that FromXElement reads, so the output can be loaded back.
        /// It returns null if building the element fails.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement xSerializedObject = null;
            try
            {
                // Logging is wrapped on its own, so a logging failure (for example a null Parent)
                // does not stop serialization.
                try
                {
                    _Log.InfoFormat("Saving association Canister{0}. Status={1}, ID={2}, Code={3}, Description={4}, SW={5:F5}, RGB=({6},{7},{8}, BarCode={9}, ExtCodes={10})", this.Parent.Index + 1, this.Status, this._ColorantID, this._ColorantCode, this._ColorantDescription, this._ColorantSW, this._DisplayColor_R, this._DisplayColor_G, this._DisplayColor_B, this._ColorantBarcode, this._ExtCodes);
                }
                catch (Exception ex)
                {
                    _Log.Error("Unable to log Save canister association", ex);
                }
                xSerializedObject =

                    new XElement(ClassName,

                        new XElement("ColorantID", _ColorantID),
                        new XElement("ColorantCode", _ColorantCode),
                        new XElement("ColorantDescription", _ColorantDescription),
                        new XElement("ColorantSW", _ColorantSW),
                        new XElement("DisplayColor_R", _DisplayColor_R),
                        new XElement("DisplayColor_G", _DisplayColor_G),
                        new XElement("DisplayColor_B", _DisplayColor_B),
                        new XElement("ColorantBarcode", this.ColorantBarcode),
                        new XElement("ExtCodes", _ExtCodes)
                    );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                xSerializedObject = null;
            }
            return xSerializedObject;
        }
        #endregion

        #region INotifyPropertyChanges
        /// <summary>
        /// Changes to "ID", "ColorantID" or "ColorantCode" also announce IsNotAssociated and
        /// IsAssociated.
        /// </summary>
        public override bool OnPropertyChanged(string pPropertyName)
        {
            bool retVal = false;
            try
            {
                retVal = base.OnPropertyChanged(pPropertyName);
                // The nested calls use names outside this list, so they do not recurse further. A
                // null name throws here and makes the method return false.
                if (pPropertyName.Equals("ID") || pPropertyName.Equals("ColorantID") || pPropertyName.Equals("ColorantCode"))
                {
                    OnPropertyChanged("IsNotAssociated");
                    OnPropertyChanged("IsAssociated");
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                retVal = false;
            }
            return retVal;
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Orders by colorant code, then by description, using culture-aware string comparison.
        /// </summary>
        public static int ByCodeComparison(ICanisterAssociation pA, ICanisterAssociation pB)
        {
            int iRet = 0;
            try
            {
                iRet = pA.ColorantCode.CompareTo(pB.ColorantCode);
                if (iRet == 0)
                {
                    iRet = pA.ColorantDescription.CompareTo(pB.ColorantDescription);
                }
            }
            catch
            {
                // Reached when a comparison throws. If both are null the result is 0. If only pA
                // is null it returns 1, so null entries sort after the others. Otherwise it
                // returns -1.
                try
                {
                    if (pA == null && pB == null)
                    {
                        iRet = 0;
                    }
                    else if (pA == null)
                    {
                        iRet = 1;
                    }
                    else
                    {
                        iRet = -1;
                    }
                }
                catch
                {
                    iRet = 0;
                }
            }
            return iRet;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Only the three string fields are nulled, written directly so that no change
        /// notifications are raised.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._ColorantCode = null;
                this._ColorantDescription = null;
                this._ExtCodes = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion

    }
}

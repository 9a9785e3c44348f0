/*
 * Links one canister to a colorant by ID, code, description, a factor named ColorantSW,
 * semicolon-joined ExtCodes and an optional colour, and stores that link as XML at a path supplied
 * by the parent Canister. Load deserializes the file into a temporary instance, copies its fields
 * into this one through CloneInfoFrom and then runs ValidateData. Save writes a ".tmp" file first
 * and then moves it onto the target name. The colour lives in a single integer that holds 24-bit
 * RGB or -1 for "no colour", and ColorantColor, ColorantColorARGB and ExistsColorantColor all read
 * and write it. Parent must be set before Load or Save, since both ask it for file paths.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows.Forms;
using SelbeBex;
using LorleTor;
using HERO_UnitText;

namespace VelvoVex
{
    /// <summary>
    /// ClassInterfaceType.None exposes this class to COM only through the interfaces it implements,
    /// and the fixed Guid keeps its class ID stable.
    /// </summary>
    [Guid("1D862AE8-E51A-69C7-944E-E7253314F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]

    public class CanisterAssociation : ComCanisterAssociationInterface ,ICloneable
    {
        /// <summary>
        /// Not written to XML, because the Parent property is marked XmlIgnore, so a deserialized
        /// instance has no parent. This is why Load copies the data into the existing object
        /// instead of replacing it.
        /// </summary>
        private Canister _Parent;

        private  int _ColorantID;
        private  string _ColorantCode = "";
        private  string _ColorantDescription = "";
        /// <summary>
        /// Defaults to 1. The property setter rejects negative values, and ValidateData turns zero
        /// or negative values back into 1.
        /// </summary>
        private double _ColorantSW = 1.0;
        private string _ExtCodes = "";
        /// <summary>
        /// -1 means no colour is set. Any other stored value keeps only the low 24 bits, so it is
        /// never negative.
        /// </summary>
        private int _ColorantColorARGB = -1;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the instance it returns
        /// in Load.
        /// </summary>
        public CanisterAssociation()
        {
        }
        public CanisterAssociation
        (
            Canister pParent
        )
        {
            _Parent = pParent;
        }

        [XmlIgnore]
        public Canister Parent
        {
            set
            {
                _Parent = value;
            }
            get
            {
                return _Parent;
            }
        }

        public int ColorantID
        {
            set
            {
                _ColorantID = value;
            }
            get
            {
                return _ColorantID;
            }
        }
        public string ColorantCode
        {
            set
            {
                _ColorantCode = value;
            }
            get
            {
                return _ColorantCode;
            }
        }
        public string ColorantDescription
        {
            set
            {
                _ColorantDescription = value;
            }
            get
            {
                return _ColorantDescription;
            }
        }
        public double ColorantSW
        {
            set
            {
                // A negative value is ignored and the old value stays. Zero is accepted here, but
                // ValidateData later replaces it with 1.
                if (value >= 0)
                {
                    _ColorantSW = value;
                }
            }
            get
            {
                return _ColorantSW;
            }
        }
        public string ExtCodes
        {
            set
            {
                 _ExtCodes = value;
            }
            get
            {
                return _ExtCodes;
            }
        }

        /// <summary>
        /// The getter returns null, not an empty array, when ExtCodes is null or empty. Splitting
        /// keeps empty entries, so "A;;B" gives {"A","","B"}.
        /// </summary>
        public string[] ExtCodesArray
        {
            get
            {
                try
                {
                    string[] reval = null;

                    if (_ExtCodes != null && _ExtCodes != "")
                    {
                        reval = _ExtCodes.Split   (';');
                    }
                    return reval;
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
                    _ExtCodes = "";
                    if (value != null)
                    {
                        for (int i = 0; i < value.Length ; i++)
                        {
                            // A separator is added only once the string is non-empty, so leading
                            // empty elements vanish. For example, {"","B"} gives "B", while
                            // {"A","","B"} gives "A;;B".
                            if (_ExtCodes != "")
                            {
                                _ExtCodes += ";";
                            }
                            _ExtCodes += value[i];
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reports true only when the ID is zero or less and the code equals "". A null code with
        /// ID 0 therefore gives false.
        /// </summary>
        [XmlAttribute]
        public bool IsNotAssociated
        {
            get
            {
                return (_ColorantID <= 0 && _ColorantCode == "");
            }
        }

        [XmlIgnore]
        public System.Drawing.Color ColorantColor
        {
            set
            {
                try
                {
                    // The alpha channel is dropped. Opaque red 0xFFFF0000 is stored as 0x00FF0000,
                    // which is 16711680, so ExistsColorantColor becomes true.
                    _ColorantColorARGB = value.ToArgb() & 0xffffff;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
            get
            {
                try
                {
                    if (ExistsColorantColor == true)
                    {
                        // The alpha byte is forced back to 0xFF, so a stored colour always comes
                        // back opaque. With no stored colour, the getter returns White.
                        return System.Drawing.Color.FromArgb(_ColorantColorARGB | unchecked((int)0xff000000));
                    }
                    else
                    {
                        return System.Drawing.Color.White;
                    }
                }
                catch
                {
                    _ColorantColorARGB = -1;
                    return System.Drawing.Color.White;
                }
            }
        }
        public int ColorantColorARGB
        {
            set
            {
                try
                {
                    // Only -1 itself clears the colour. Any other value is masked to 24 bits, so
                    // -2 (0xFFFFFFFE) is stored as 0xFFFFFE and counts as a colour.
                    if (value != -1)
                    {
                        _ColorantColorARGB = value & 0xffffff;
                    }
                    else
                    {
                        _ColorantColorARGB = value;
                    }
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
            get
            {
                return _ColorantColorARGB;
            }
        }
        /// <summary>
        /// Setting true keeps an existing colour and falls back to white (0xFFFFFF) only when none
        /// is set. Setting false clears the colour to -1.
        /// </summary>
        [XmlIgnore]
        public bool ExistsColorantColor
        {
            set
            {
                try
                {
                    if (value == true)
                    {
                        if(_ColorantColorARGB < 0)
                        {
                            ColorantColorARGB = unchecked((int)0xffffff);
                        }
                    }
                    else
                    {
                        _ColorantColorARGB = -1;
                    }
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
            get
            {
                try
                {
                    return _ColorantColorARGB >= 0;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }
        /// <summary>
        /// Clears the ID, code, description and factor, but leaves ExtCodes and the colour
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            _ColorantCode = "";
            _ColorantDescription = "";
            _ColorantID = 0;
            _ColorantSW = 1;
        }
        /// <summary>
        /// Writes the fields directly, bypassing the ColorantSW setter, so a negative factor stays
        /// until ValidateData runs. The shorter overloads pass an empty description and a factor of
        /// 1.0.
        /// </summary>
        public void SetAssociation(int pColorantID, string pColorantCode, string pColorantDescription , double pColorantSW)
        {
            _ColorantID = pColorantID;
            _ColorantCode = pColorantCode;
            _ColorantDescription = pColorantDescription;
            _ColorantSW = pColorantSW;
        }
        public void SetAssociation(int pColorantID, string pColorantCode)
        {
            SetAssociation(pColorantID, pColorantCode, "", 1.0);
        }
        public void SetAssociation(int pColorantID)
        {
            SetAssociation(pColorantID, "", "", 1.0);
        }

        /// <summary>
        /// Puts a single space between code and description only when both are non-empty. For
        /// example, "R1" with "Red" gives "R1 Red", and "" with "Red" gives "Red".
        /// </summary>
        public string GetColorantCodeAndDescritpionViewString()
        {
            try
            {
                string reval = "";
                reval = _ColorantCode ;

                if (reval != "" && _ColorantDescription != "")
                {
                    reval += " ";
                }
                if (_ColorantDescription != "")
                {
                    reval += _ColorantDescription;
                }
                return reval;
            }
            catch ( Exception ex )
            {
                throw ex;
            }
        }

        /// <summary>
        /// A missing file counts as success and keeps the current values. A read or deserialize
        /// error is swallowed and returns false, but ValidateData still runs in both cases.
        /// </summary>
        public bool Load()
        {
            bool reval = false;
            try
            {
                try
                {
                    if (System.IO.File.Exists(_Parent.GetXmlFullFileName(E_CanisterDataType.CanisterAssociation)) == true)
                    {
                        XmlSerializer Serializer = new XmlSerializer(typeof(VelvoVex.CanisterAssociation));
                        VelvoVex.CanisterAssociation _Info;
                        using (TextReader _TextReader = new StreamReader(_Parent.GetXmlFullFileName(E_CanisterDataType.CanisterAssociation)))
                        {
                            _Info = (VelvoVex.CanisterAssociation)Serializer.Deserialize(_TextReader);
                        }
                        // Copying into this object keeps Parent and any outside references to this
                        // instance valid.
                        CloneInfoFrom(_Info);
                        _Info = null;
                        reval = true;
                    }
                    else
                    {
                        reval = true;
                    }
                }
                catch
                {
                }
                ValidateData();
            }
            catch
            {
                reval = false;
            }
            return reval;
        }
        /// <summary>
        /// Returns false without writing anything when there is no parent or the parent reports an
        /// empty folder path.
        /// </summary>
        public bool Save()
        {
            bool reval = false;
            TextWriter tw = null;
            try
            {
                if (_Parent != null)
                {
                    string pXmlPathName = _Parent.GetXmlPath(E_CanisterDataType.CanisterAssociation);
                    if (pXmlPathName != "")
                    {
                        try
                        {
                            string pTargetXmlFileName = _Parent.GetXmlFullFileName(E_CanisterDataType.CanisterAssociation);
                            string pTargetTempXmlFileName = pTargetXmlFileName + ".tmp";

                            // Creates the folder when it does not yet exist, for example on the
                            // first save.
                            if (System.IO.Directory.Exists(pXmlPathName) == false)
                            {
                                System.IO.Directory.CreateDirectory(pXmlPathName);
                            }

                            XmlSerializer serializer = new XmlSerializer(typeof(VelvoVex.CanisterAssociation));
                            tw = new StreamWriter(pTargetTempXmlFileName);
                            serializer.Serialize(tw, this);
                            // Closing flushes the serialized XML and releases the temporary file,
                            // so it can be moved afterwards.
                            tw.Close();

                            if (System.IO.File.Exists(pTargetXmlFileName) == true)
                            {
                                System.IO.File.Delete(pTargetXmlFileName);
                            }
                            DateTime pStart = System.DateTime.Now;

                            // Polls until the deleted target no longer exists, stopping once the
                            // Milliseconds part of the elapsed time reaches 250. This gives Move a
                            // free destination.
                            while (System.IO.File.Exists(pTargetXmlFileName) == true)
                            {
                                TimeSpan Elapsed = System.DateTime.Now - pStart;
                                if (Elapsed.Milliseconds >= 250)
                                {
                                    break;
                                }
                            }
                            // File.Move throws if the destination still exists. That exception is
                            // caught below, Save returns false, and the ".tmp" file is left in
                            // place.
                            System.IO.File.Move(pTargetTempXmlFileName, pTargetXmlFileName);
                            reval = true;
                        }
                        catch
                        {
                            reval = false;
                        }
                    }
                }

            }
            catch
            {
                reval = false;
                try
                {
                    if (tw != null)
                    {
                        tw.Close();
                        tw.Dispose();
                        tw = null;
                    }
                }
                catch
                {
                }
            }
            
            return reval;
        }
        /// <summary>
        /// Its only rule is that ColorantSW must be positive: a value of zero or less becomes 1.
        /// </summary>
        public bool ValidateData()
        {
            bool reval = false;
            try
            {
                if (_ColorantSW <= 0)
                {
                    _ColorantSW = 1;
                }
                reval = true;
            }
            catch
            {
                reval = false;
            }
            return reval;
        }
        /// <summary>
        /// Copies the six data fields but not Parent. Writing straight to the fields skips the
        /// property setters' checks. A null source raises an exception that is rethrown to the
        /// caller.
        /// </summary>
        public void CloneInfoFrom(VelvoVex.CanisterAssociation pSource)
        {
            try
            {
                _ColorantID = pSource.ColorantID;
                _ColorantCode = pSource.ColorantCode;
                _ColorantDescription = pSource.ColorantDescription;
                _ColorantSW = pSource.ColorantSW;
                _ExtCodes = pSource.ExtCodes;
                _ColorantColorARGB = pSource.ColorantColorARGB;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Shallow copy: the clone shares the same Parent reference and the same string instances.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Suitable as a Comparison for List.Sort. It orders by code, then by description, using
        /// culture-sensitive string.CompareTo.
        /// </summary>
        public static int ByCodeComparison(CanisterAssociation x, CanisterAssociation y) 
        {
            int reval = 0;
            try
            {
                reval = x.ColorantCode.CompareTo(y.ColorantCode);
                if (reval == 0)
                {
                    reval = x.ColorantDescription.CompareTo(y.ColorantDescription);
                }
            }
            catch
            {
                // A null argument or a null code lands here. A null x sorts after a non-null y
                // (1), and any failure with a non-null x gives -1, so a null y sorts last.
                try
                {
                    if (x == null && y == null)
                    {
                        reval = 0;
                    }
                    else
                    {
                        if (x == null)
                        {
                            reval = 1;
                        }
                        else
                        {
                            reval = -1;
                        }
                    }
                }
                catch
                {
                    reval = 0;
                }
            }
            return reval;
        }
    }
}

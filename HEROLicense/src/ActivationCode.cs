/*
 * Holds the fields of a license activation code and converts them to and from a 15-byte payload
 * that a Crypting instance, built from the ActivationKey inherited from BaseActivatedClass,
 * encodes and decodes. Most accessors and methods first check IsActive and throw TypeLoadException
 * when it is false, so an instance is only usable once the base class is active, for example after
 * the byte-array constructor has called ActivateClass. The CryptedCode getter packs the fields in
 * a fixed order, and its setter reads that same order back and rebuilds the license and validity
 * types from sentinel values. IsValid compares the decoded fields with a RequestCode, and the +
 * operator merges two codes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using hAMSLicense;

namespace HERO_License
{
    public class ActivationCode : BaseActivatedClass, ICloneable
    {
        /// <summary>
        /// Backing fields are read and written directly by CryptedCode, SetFlag and GetFlag, which
        /// bypass the IsActive checks in the public properties.
        /// </summary>
        protected byte _SoftwareID;
        protected byte _SoftwareSubID;
        /// <summary>
        /// Only the low three bytes of this value reach the encoded payload, so bits 24 and above
        /// are lost on a round trip through CryptedCode.
        /// </summary>
        protected int _Flags;
        /// <summary>
        /// Only the low two bytes are encoded, and on decoding the values 0 and 65535 are read as
        /// the ForEver and JustFlags license types rather than as Period day counts.
        /// </summary>
        protected int _LicenseDays;
        protected byte _ValidityDays;
        /// <summary>
        /// Always four bytes: the setter rejects other lengths and the encoder and decoder use
        /// offsets 0 to 3.
        /// </summary>
        protected byte[] _LicenseID = new byte[4];
        /// <summary>
        /// Starts as midnight of the current day, which is the lower bound that IsValidityTimeOk
        /// uses for Period validity.
        /// </summary>
        protected DateTime _LicenseDate = DateTime.Today;
        protected E_LicenseType _LicenseType = E_LicenseType.Period;
        protected E_LicenseValidityType _ValidityType = E_LicenseValidityType.ForEver;

        public ActivationCode() : base()
        {
            this.OnInitialize();
        }


        /// <summary>
        /// ActivateClass runs before OnInitialize, so an override of OnInitialize can already use
        /// the IsActive-guarded properties.
        /// </summary>
        public ActivationCode(byte[] pActivationKey) : base()
        {
            try
            {
                this.ActivateClass(pActivationKey);
                this.OnInitialize();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Hook for derived classes, called at the end of both constructors.
        /// </summary>
        protected virtual void OnInitialize()
        {
            // Rien à faire
        }


        public E_SoftwareID ManagedSoftwareID
        {
            get
            {
                try
                {
                    E_SoftwareID Result = E_SoftwareID.Unknown;
                    // Maps the raw SoftwareID byte to the first E_SoftwareID member whose value,
                    // truncated to a byte, equals it. If nothing matches, the result stays
                    // Unknown.
                    Array temp = Enum.GetValues(typeof(E_SoftwareID));
                    if (temp != null)
                    {
                        for (int i = 0; i < temp.Length && Result == E_SoftwareID.Unknown; i++)
                        {
                            if ((byte)(int)temp.GetValue(i) == this.SoftwareID)
                            {
                                Result = (E_SoftwareID)temp.GetValue(i);
                            }
                        }
                    }
                    return Result;
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
            set
            {
                try
                {
                    // The enum value is truncated to a byte, so only its low eight bits are
                    // stored.
                    this.SoftwareID = (byte)value;
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }

        public byte[] LicenseID
        {
            get
            {
                if (this.IsActive)
                {
                    // Returns the stored array itself, so changes a caller makes to it change this
                    // code too.
                    return _LicenseID;
                }
                throw new TypeLoadException();
            }
            set
            {
                try
                {
                    // A null value fails here with a NullReferenceException, which the catch below
                    // rethrows.
                    if (value.Length == 4)
                    {
                        _LicenseID = value;
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }

        public byte SoftwareID
        {
            get
            {
                if (this.IsActive)
                {
                    return this._SoftwareID;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._SoftwareID = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public byte SoftwareSubID
        {
            get
            {
                if (this.IsActive)
                {
                    return this._SoftwareSubID;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._SoftwareSubID = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public int Flags
        {
            get
            {
                if (this.IsActive)
                {
                    return this._Flags;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._Flags = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public int LicenseDays
        {
            get
            {
                if (this.IsActive)
                {
                    return this._LicenseDays;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._LicenseDays = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public DateTime LicenseDate
        {
            get
            {
                if (this.IsActive)
                {
                    return this._LicenseDate;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._LicenseDate = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public byte ValidityDays
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ValidityDays;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._ValidityDays = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public E_LicenseType LicenseType
        {
            get
            {
                if (this.IsActive)
                {
                    return this._LicenseType;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._LicenseType = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public E_LicenseValidityType ValidityType
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ValidityType;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (this.IsActive)
                {
                    this._ValidityType = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }

        public Byte[] CryptedCode
        {
            get
            {
                try
                {
                    if (this.IsActive)
                    {
                        // A new Crypting is built from ActivationKey on every read, and the setter
                        // does the same, so both directions use the key that is current at the
                        // time of the call.
                        Crypting Schifra = new Crypting(this.ActivationKey);
                        // Payload layout by byte offset: 0-3 license ID, 4 software ID, 5 sub ID,
                        // 6-8 flags, 9-10 license days, 11-13 year, month and day, 14 validity
                        // days; the setter depends on these exact offsets.
                        List<Byte> B_Bytes = new List<Byte>();

                        //Ajout du numéro de license
                        for (int i = 0; i < _LicenseID.Length; i++)
                        {
                            B_Bytes.Add(_LicenseID[i]);
                        }

                        B_Bytes.Add(this._SoftwareID);
                        B_Bytes.Add(this._SoftwareSubID);

                        // BitConverter uses the machine's byte order, so on a little-endian
                        // machine these are the three lowest-order bytes; for example, flags
                        // 0x01000005 encode as 05 00 00 and the top byte is dropped.
                        byte[] B_Temp = BitConverter.GetBytes(this._Flags);
                        for (int i = 0; i < 3; i++)
                        {
                            B_Bytes.Add(B_Temp[i]);
                        }

                        // ForEver writes 0 and JustFlags writes 0xFFFF, the two values the setter
                        // checks to recover the license type, so a Period license with 0 or 65535
                        // days comes back as one of those types.
                        switch (_LicenseType)
                        {
                            case E_LicenseType.ForEver:
                                for (int i = 0; i < 2; i++)
                                {
                                    B_Bytes.Add(0);
                                }
                                break;
                            case E_LicenseType.Period:
                                byte[] B_Day_Temp = BitConverter.GetBytes(this._LicenseDays);
                                for (int i = 0; i < 2; i++)
                                {
                                    B_Bytes.Add(B_Day_Temp[i]);
                                }
                                break;
                            case E_LicenseType.JustFlags:
                                byte[] B_Day_JustFlags_Temp = BitConverter.GetBytes(0xFFFF);
                                for (int i = 0; i < 2; i++)
                                {
                                    B_Bytes.Add(B_Day_JustFlags_Temp[i]);
                                }
                                break;
                        }

                        // Keeps the last two digits of the year, so a year ending in 24 becomes
                        // the byte 24, and the setter rebuilds it as 2000 + 24.
                        string Year = this._LicenseDate.Year.ToString();
                        Year = Year.Substring(Year.Length - 2, 2);
                        B_Bytes.Add(Byte.Parse(Year));
                        B_Bytes.Add((byte) this._LicenseDate.Month);
                        B_Bytes.Add((byte)this._LicenseDate.Day);

                        // Zero marks ForEver validity; a Period with ValidityDays of 0 also writes
                        // 0 and is decoded as ForEver.
                        switch (_ValidityType)
                        {
                            case E_LicenseValidityType.Period:
                                B_Bytes.Add(this._ValidityDays);
                                break;
                            case E_LicenseValidityType.ForEver:
                                B_Bytes.Add(0);
                                break;
                        }

                        return Schifra.EncodeBytes(B_Bytes.ToArray());
                    }
                    else
                    {
                        throw new TypeLoadException();
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
            set
            {
                try
                {
                    if (this.IsActive)
                    {
                        Crypting Schifra = new Crypting(this.ActivationKey);
                        // The decoded array needs at least 15 bytes; a shorter one makes the
                        // indexing below throw.
                        Byte[] B_Bytes = Schifra.DecodeBytes(value);
                        
                        //On récupère le numéro de license
                        this._LicenseID = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            this._LicenseID[i] = B_Bytes[i];
                        }

                        this._SoftwareID = B_Bytes[4];
                        this._SoftwareSubID = B_Bytes[5];


                        // The fourth byte of B_Temp stays zero, so decoded flags never have bits
                        // 24 to 31 set.
                        byte[] B_Temp = new byte[4];
                        for (int i = 0; i < 3; i++)
                        {
                            B_Temp[i] = B_Bytes[6 + i];
                        }
                        this._Flags = BitConverter.ToInt32(B_Temp, 0);

                        // Only two day bytes are copied into a zeroed four-byte buffer, so the
                        // result is always between 0 and 65535.
                        byte[] B_TempDays = new byte[4];
                        for (int i = 0; i < 2; i++)
                        {
                            B_TempDays[i] = B_Bytes[9 + i];
                        }
                        this._LicenseDays = BitConverter.ToInt32(B_TempDays, 0);
                        if (this._LicenseDays == 0)
                        {
                            this._LicenseType = E_LicenseType.ForEver;
                        }
                        else if (this._LicenseDays == 65535)
                        {
                            this._LicenseType = E_LicenseType.JustFlags;
                        }
                        else
                        {
                            this._LicenseType = E_LicenseType.Period;
                        }

                        // A month or day byte outside the calendar range makes this DateTime
                        // constructor throw, and the exception is passed on to the caller.
                        this._LicenseDate = new DateTime(2000 + B_Bytes[11], B_Bytes[12], B_Bytes[13]);
                        this._ValidityDays = B_Bytes[14];

                        if (this._ValidityDays == 0)
                        {
                            this._ValidityType = E_LicenseValidityType.ForEver;
                        }
                        else
                        {
                            this._ValidityType = E_LicenseValidityType.Period;
                        }
                    }
                    else
                    {
                        throw new TypeLoadException();
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }

        /// <summary>
        /// Sets or clears bit pIndex using 2 raised to pIndex as the mask; index 0 is mask 1 and
        /// index 3 is mask 8. Bits 24 and up are not kept by CryptedCode.
        /// </summary>
        public void SetFlag(int pIndex, bool pValue)
        {
            if (this.IsActive)
            {
                try
                {
                    if (pValue)
                    {
                        _Flags |= (int)Math.Pow((double)2, (double)pIndex);
                    }
                    else
                    {
                        _Flags &= ~(int)Math.Pow((double)2, (double)pIndex);
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
            else
            {
                throw new TypeLoadException();
            }
        }

        public bool GetFlag(int pIndex)
        {
            if (this.IsActive)
            {
                try
                {
                    // Any nonzero result of the mask test means the bit is set; for example, flags
                    // 10 with index 3 gives 10 & 8 = 8, which is true.
                    if ((_Flags & (int)Math.Pow((double)2, (double)pIndex)) != 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
            else
            {
                throw new TypeLoadException();
            }
        }


        /// <summary>
        /// Returns true for ForEver validity, and for Period validity only while the current time
        /// lies between LicenseDate and LicenseDate plus ValidityDays, both ends included. Any
        /// exception inside yields false, but an inactive instance throws.
        /// </summary>
        public bool IsValidityTimeOk()
        {
            bool B_Result = false;
            if (this.IsActive)
            {
                try
                {
                    switch (_ValidityType)
                    {
                        case E_LicenseValidityType.Period:
                            // LicenseDate is a date at midnight, so with ValidityDays 10 the code
                            // is valid from midnight of its date until midnight ten days later.
                            if (DateTime.Now >= _LicenseDate && DateTime.Now <= _LicenseDate.AddDays(_ValidityDays))
                            {
                                B_Result = true;
                            }
                            else
                            {
                                B_Result = false;
                            }
                            break;

                        case E_LicenseValidityType.ForEver:
                            B_Result = true;
                            break;
                    }
                }
                catch
                {
                    B_Result = false;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
            return B_Result;
        }

        /// <summary>
        /// Same as the two-argument overload with the validity-time check turned on.
        /// </summary>
        public bool IsValid(RequestCode pReqCode)
        {
            try
            {
                return this.IsValid(pReqCode, true);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// True only when the time check passes (or is skipped), the software ID and sub ID match,
        /// and all four license ID bytes match the request code.
        /// </summary>
        public bool IsValid(RequestCode pReqCode, bool pCheckValidityTime)
        {
            bool B_Result = false;
            if (this.IsActive)
            {
                try
                {
                    bool TimeValidity;
                    if (pCheckValidityTime)
                    {
                        TimeValidity = this.IsValidityTimeOk();
                    }
                    else
                    {
                        TimeValidity = true;
                    }

                    if (TimeValidity && this.SoftwareID == pReqCode.SoftwareID && this.SoftwareSubID == pReqCode.SoftwareSubID)
                    {
                        B_Result = true;
                        // Stops at the first mismatched byte, since B_Result then becomes false.
                        for (int i = 0; i < 4 && B_Result; i++)
                        {
                            if (this.LicenseID[i] != pReqCode.LicenseID[i])
                            {
                                B_Result = false;
                            }
                        }
                    }
                    else
                    {
                        B_Result = false;
                    }
                }
                catch
                {
                    B_Result = false;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
            return B_Result;
        }

        /// <summary>
        /// Starts from a clone of b, so every field of b except the ones below is kept, then ORs in
        /// a's flags and takes the larger license type (by underlying integer value) and the larger
        /// day count. Both operands must be active, or Clone and the property accessors throw.
        /// </summary>
        public static ActivationCode operator +(ActivationCode a, ActivationCode b)
        {
            try
            {
                // MemberwiseClone is shallow, so the result shares the same license ID array with
                // b.
                ActivationCode FRes = (ActivationCode)b.Clone();

                FRes.Flags |= a.Flags;
                FRes.LicenseType = (E_LicenseType) Math.Max((int)a.LicenseType, (int)b.LicenseType);
                FRes.LicenseDays = Math.Max(a.LicenseDays, b.LicenseDays);

                return FRes;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #region ICloneable Members

        /// <summary>
        /// The shallow copy keeps every field value, including the reference to the _LicenseID
        /// array, which the clone and the original then share.
        /// </summary>
        public object Clone()
        {
            object temp;
            if (this.IsActive)
            {
                try
                {
                    temp = this.MemberwiseClone();
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
            else
            {
                throw new TypeLoadException();
            }
            return temp;
        }

        #endregion

        public override string ToString()
        {
            try
            {
                // Returns the encoded payload from CryptedCode as a string, so it throws
                // TypeLoadException when the instance is inactive.
                return Common.GetStringFromByteArray(this.CryptedCode);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }

}

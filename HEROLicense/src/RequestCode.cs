/*
 * Holds the fields of an installation's request code and converts them to and from their encoded
 * byte form. Every property declared here throws TypeLoadException while the object is inactive;
 * ManagedSoftwareID throws through SoftwareID. Activation comes from the constructor that takes a
 * key, or from ActivateClass. The CryptedCode getter packs the fields in a fixed order and encodes
 * them with Crypting under the stored ActivationKey. Its setter decodes the bytes and splits them
 * back into the same fields.
 */
using System;
using System.Collections.Generic;

namespace HERO_License
{
    /// <summary>
    /// The request code of an installation: licence number (4 bytes), software ID, sub ID and
    /// FreeInfoLenght bytes of free information, encoded with Crypting. An ActivationCode is valid
    /// for it when software ID, sub ID and licence number match.
    /// </summary>
    public class RequestCode : BaseActivatedClass
    {
        protected byte[] _LicenseID = new byte[4];
        protected byte _SoftwareID;
        protected byte _SoftwareSubID;
        /// <summary>
        /// Because this starts empty, FreeInfo keeps nothing until FreeInfoLenght or CryptedCode
        /// gives it a length.
        /// </summary>
        protected byte[] _FreeInfo = new byte[0];

        public RequestCode() : base()
        {
        }

        public RequestCode(byte[] pActivationKey) : base()
        {
            // The result is ignored: a wrong key leaves the object inactive, and its members then
            // throw.
            this.ActivateClass(pActivationKey);
        }

        public E_SoftwareID ManagedSoftwareID
        {
            get
            {
                // Same low-byte match as ActivationCode.ManagedSoftwareID.
                E_SoftwareID Result = E_SoftwareID.Unknown;
                Array temp = Enum.GetValues(typeof(E_SoftwareID));
                // The loop ends at the first enum value whose low byte equals SoftwareID, and
                // gives Unknown when none matches. A value of 257 compares as 1.
                for (int i = 0; i < temp.Length && Result == E_SoftwareID.Unknown; i++)
                {
                    if ((byte)(int)temp.GetValue(i) == this.SoftwareID)
                    {
                        Result = (E_SoftwareID)temp.GetValue(i);
                    }
                }
                return Result;
            }
            set
            {
                // Only the low byte of the enum value is stored, and this throws when the object
                // is inactive.
                this.SoftwareID = (byte)value;
            }
        }

        /// <summary>
        /// The array itself is returned, so callers may change single bytes in place.
        /// </summary>
        public byte[] LicenseID
        {
            get
            {
                if (this.IsActive)
                {
                    return _LicenseID;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                // Exactly four bytes are accepted. The caller's array is kept as given, not
                // copied.
                if (value.Length != 4)
                {
                    throw new IndexOutOfRangeException();
                }
                _LicenseID = value;
            }
        }

        public byte SoftwareID
        {
            get
            {
                if (this.IsActive)
                {
                    return _SoftwareID;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                _SoftwareID = value;
            }
        }

        public byte SoftwareSubID
        {
            get
            {
                if (this.IsActive)
                {
                    return _SoftwareSubID;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                _SoftwareSubID = value;
            }
        }

        /// <summary>
        /// Setting a longer or shorter array keeps FreeInfoLenght bytes: cut, or padded with zeros.
        /// </summary>
        public byte[] FreeInfo
        {
            get
            {
                if (this.IsActive)
                {
                    return _FreeInfo;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                // The new array takes the current length, not the value's. With length 3, setting
                // {1,2,3,4,5} keeps {1,2,3}, and setting {9} gives {9,0,0}.
                byte[] _new = new byte[_FreeInfo.Length];
                Array.Copy(value, _new, Math.Min(value.Length, _new.Length));
                _FreeInfo = _new;
            }
        }

        /// <summary>
        /// Changing the length keeps the bytes that still fit.
        /// </summary>
        public int FreeInfoLenght
        {
            get
            {
                if (this.IsActive)
                {
                    return _FreeInfo.Length;
                }
                throw new TypeLoadException();
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                // The same length leaves the array alone. On {7,8,9}, a length of 2 gives {7,8}
                // and a length of 5 gives {7,8,9,0,0}. A negative length throws when the array is
                // allocated.
                if (value != _FreeInfo.Length)
                {
                    byte[] _new = new byte[value];
                    Array.Copy(_FreeInfo, _new, Math.Min(value, _FreeInfo.Length));
                    _FreeInfo = _new;
                }
            }
        }

        public byte[] CryptedCode
        {
            get
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                // Bytes 0 to 3 are the licence number, byte 4 the software ID, byte 5 the sub ID,
                // and bytes from 6 on the free information. The setter reads the same offsets.
                List<byte> B_Bytes = new List<byte>(_LicenseID);
                B_Bytes.Add(_SoftwareID);
                B_Bytes.Add(_SoftwareSubID);
                B_Bytes.AddRange(_FreeInfo);
                return new Crypting(this.ActivationKey).EncodeBytes(B_Bytes.ToArray());
            }
            set
            {
                if (!this.IsActive)
                {
                    throw new TypeLoadException();
                }
                byte[] B_Bytes = new Crypting(this.ActivationKey).DecodeBytes(value);
                // Fewer than six bytes cannot hold the fixed fields. The throw comes before any
                // field changes, so all fields keep their old values.
                if (B_Bytes.Length < 6)
                {
                    throw new IndexOutOfRangeException();
                }
                // This is a fresh array, so a LicenseID array handed out earlier is no longer the
                // one in use.
                _LicenseID = new byte[4];
                Array.Copy(B_Bytes, _LicenseID, 4);
                _SoftwareID = B_Bytes[4];
                _SoftwareSubID = B_Bytes[5];
                // Everything after byte 5 becomes free information, so FreeInfoLenght becomes the
                // decoded length minus 6.
                _FreeInfo = new byte[B_Bytes.Length - 6];
                Array.Copy(B_Bytes, 6, _FreeInfo, 0, _FreeInfo.Length);
            }
        }
    }
}

/*
 * Represents a three-part numeric version (major, minor, private). It can be built from integers,
 * from a dotted string or from a FileVersionInfo, and it compares versions part by part. The
 * string and FileVersionInfo constructors, the static Get helpers and the Version setter all route
 * into the two Load methods. Those methods overwrite the three fields that the properties, the
 * operators and Clone read. Equality is by value through Equals, which == and != call, and >= and
 * <= combine the strict operators with ==. Parse and conversion failures reach the caller as
 * exceptions.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SelbeBex.Statics
{
    public class FileVersion : ICloneable
    {

        private int _MajorPart;
        private int _MinorPart;
        private int _PrivatePart;

        /// <summary>
        /// Leaves all three parts at zero, giving version 0.0.0. XmlSerializer needs a public
        /// parameterless constructor, and it reads and writes the three int properties.
        /// </summary>
        public FileVersion()
        {

        }
        public FileVersion(int pMajorPart, int pMinorPart, int pPrivatePart)
        {
            _MajorPart = pMajorPart;
            _MinorPart = pMinorPart;
            _PrivatePart = pPrivatePart;
        }
        /// <summary>
        /// Copies the file version numbers from pFVI; LoadFromFileVersionInfo decides which parts
        /// are kept.
        /// </summary>
        public FileVersion(FileVersionInfo pFVI)
        {
            try
            {
                LoadFromFileVersionInfo(pFVI);
            }
            catch (Exception fvix)
            {
                throw fvix;
            }
        }
        /// <summary>
        /// Parses a dotted string such as "2.5.1" and fails under the same rules as
        /// LoadFromVersionString.
        /// </summary>
        public FileVersion(string pVersionString)
        {
            try
            {
                LoadFromVersionString(pVersionString);
            }
            catch (Exception fvsx)
            {
                throw fvsx;
            }
        }

        public int MajorPart
        {
            get { return _MajorPart; }
            set { _MajorPart = value; }
        }
        public int MinorPart
        {
            get { return _MinorPart; }
            set { _MinorPart = value; }
        }
        public int PrivatePart
        {
            get { return _PrivatePart; }
            set { _PrivatePart = value; }
        }

        /// <summary>
        /// Excluded from XML serialization so the version is stored once, through the three int
        /// properties. The getter joins them with dots, e.g. 1, 10, 0 gives "1.10.0".
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get
            {
                return _MajorPart.ToString() + "." + _MinorPart.ToString() + "." + _PrivatePart.ToString();
            }
            set
            {
                try
                {
                    // Assigning a string reparses all three parts. A malformed value throws and
                    // may leave the earlier parts already changed.
                    LoadFromVersionString(value);
                }
                catch (Exception vsx)
                {
                    throw vsx;
                }
            }
        }
        public void LoadFromFileVersionInfo(FileVersionInfo pFVI)
        {
            try
            {
                _MajorPart = pFVI.FileMajorPart;
                _MinorPart = pFVI.FileMinorPart;
                _PrivatePart = pFVI.FilePrivatePart;
            }
            catch (Exception fvix)
            {
                throw fvix;
            }
        }
        public void LoadFromVersionString(string pVersionString)
        {
            try
            {
                string[] splitVS = pVersionString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // Each part is stored as soon as it parses. With fewer than three pieces
                // (IndexOutOfRangeException) or a non-numeric piece (FormatException), the earlier
                // parts keep their new values when the exception leaves.
                _MajorPart = Int32.Parse(splitVS[0]);
                _MinorPart = Int32.Parse(splitVS[1]);
                _PrivatePart = Int32.Parse(splitVS[2]);
            }
            catch (Exception vsx)
            {
                throw vsx;
            }
        }

        public static FileVersion GetFromFileVersionInfo(FileVersionInfo pFVI)
        {
            try
            {
                return new FileVersion(pFVI);
            }
            catch (Exception fvix)
            {
                throw fvix;
            }
        }
        public static FileVersion GetFromFileVersionString(string pVersionString)
        {
            try
            {
                return new FileVersion(pVersionString);
            }
            catch (Exception fvsx)
            {
                throw fvsx;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                return base.GetHashCode();
            }
            catch (Exception ghcx)
            {
                throw ghcx;
            }
        }
        public override string ToString()
        {
            try
            {
                return Version;
            }
            catch (Exception tsx)
            {
                throw tsx;
            }
        }
        public override bool Equals(object obj)
        {
            bool retBool = false;
            try
            {
                FileVersion fv = null;

                // Accepts another FileVersion or a FileVersionInfo. For null or any other type, fv
                // stays null, the comparison below throws NullReferenceException, and the catch
                // turns that into false.
                if (obj is FileVersion)
                    fv = (FileVersion)obj;
                else if (obj is FileVersionInfo)
                    fv = FileVersion.GetFromFileVersionInfo((FileVersionInfo)obj);

                return (this.MajorPart == fv.MajorPart && this.MinorPart == fv.MinorPart && this.PrivatePart == fv.PrivatePart);
            }
            catch
            {
                retBool = false;
            }
            return retBool;
        }

        public static bool operator >(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                bool retBool = false;

                // Compares major first, then minor only on a major tie, then private only on a
                // minor tie, all as numbers rather than text. For example, 1.10.0 > 1.9.5 is true
                // because 10 > 9. Equal versions give false, and a null operand throws
                // NullReferenceException.
                if (fv1.MajorPart > fv2.MajorPart)
                    retBool = true;
                else if (fv1.MajorPart == fv2.MajorPart)
                {
                    if (fv1.MinorPart > fv2.MinorPart)
                        retBool = true;
                    else if (fv1.MinorPart == fv2.MinorPart)
                    {
                        if (fv1.PrivatePart > fv2.PrivatePart)
                            retBool = true;
                    }
                }
                return retBool;
            }
            catch (Exception gtx)
            {
                throw gtx;
            }
        }
        public static bool operator <(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                bool retBool = false;

                // Mirrors operator > with the same tie order; equal versions give false.
                if (fv1.MajorPart < fv2.MajorPart)
                    retBool = true;
                else if (fv1.MajorPart == fv2.MajorPart)
                {
                    if (fv1.MinorPart < fv2.MinorPart)
                        retBool = true;
                    else if (fv1.MinorPart == fv2.MinorPart)
                    {
                        if (fv1.PrivatePart < fv2.PrivatePart)
                            retBool = true;
                    }
                }
                return retBool;
            }
            catch (Exception ltx)
            {
                throw ltx;
            }
        }
        public static bool operator >=(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                // For the equal case, >= and <= call ==, which compares all three parts through
                // Equals.
                return ((fv1 > fv2) || (fv1 == fv2));
            }
            catch (Exception getx)
            {
                throw getx;
            }
        }
        public static bool operator <=(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                return ((fv1 < fv2) || (fv1 == fv2));
            }
            catch (Exception letx)
            {
                throw letx;
            }
        }
        public static bool operator ==(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                // Two null references are equal, and a null left side against a non-null right
                // side is unequal. A non-null left side defers to Equals, which returns false for
                // a null right side.
                if (ReferenceEquals(fv1, null))
                    return ReferenceEquals(fv2, null);
                return (fv1.Equals(fv2));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static bool operator !=(FileVersion fv1, FileVersion fv2)
        {
            try
            {
                // Gives exactly the inverse of operator == for each combination of null and
                // non-null operands.
                if (ReferenceEquals(fv1, null))
                    return !ReferenceEquals(fv2, null);
                return (!fv1.Equals(fv2));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public object Clone()
        {
            try
            {
                // Returns a separate instance, so changing a part of the clone leaves this one
                // unchanged.
                return new FileVersion(this._MajorPart, this._MinorPart, this._PrivatePart);
            }
            catch (Exception cx)
            {
                throw cx;
            }
        }
    }
}

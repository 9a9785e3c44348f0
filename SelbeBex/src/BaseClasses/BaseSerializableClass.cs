/*
 * Saves an object to an XML file and loads it back using XmlSerializer, keyed on the runtime type
 * so that derived classes round-trip their own public members. The file location is held as a
 * directory plus a file name, which can be set separately or together as one full path. Load
 * deserializes into a separate instance and passes it to CloneInfoFrom, which copies it in through
 * DoCloneInfoFrom or calls SetDefaultData when no file was read. Save writes a ".tmp" sibling
 * first, then replaces the target by deleting it and renaming. Load and Save catch every
 * exception, return false on failure and keep the exception in LastException, which each call
 * resets.
 */
namespace SelbeBex.BaseClasses
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using SelbeBex.Statics;


    [Serializable]
    public partial class BaseSerializableClass : IBaseSerializableClass
    {

        #region Members Variables

        protected String _XmlPath = "";
        protected String _XmlFileName = "";

        /// <summary>
        /// Holds the exception from the most recent Load, Save or CloneInfoFrom call, and is null
        /// after a call succeeds.
        /// </summary>
        protected Exception _LastException = null;

        #endregion



        #region Properties

        /// <summary>
        /// Fully Qualifed Path to the XML file
        /// </summary>
        [XmlIgnore]
        public virtual String XmlPath
        {
            get
            {
                return _XmlPath;
            }

            set
            {
                try
                {
                    // Trailing slash is stripped before storing, so the path joins cleanly with
                    // the file name.
                    this._XmlPath = Functions.RemoveLastSlash(value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        [XmlIgnore]
        public virtual String XmlFileName
        {
            get
            {
                return _XmlFileName;
            }

            set
            {
                this._XmlFileName = value;
            }
        }



        /// <summary>
        /// XmlIgnore keeps the location out of the serialized XML, like the other path properties.
        /// </summary>
        [XmlIgnore]
        public virtual String XmlFullFileName
        {
            get
            {
                return Path.Combine(this.XmlPath, this.XmlFileName);
            }
            set
            {
                try
                {
                    // FileInfo splits the path, so "C:\data\cfg.xml" stores "C:\data" and
                    // "cfg.xml"; the fields are written directly, bypassing RemoveLastSlash.
                    FileInfo fi = new FileInfo(value);

                    _XmlPath = fi.DirectoryName;
                    _XmlFileName = fi.Name;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }



        [XmlIgnore]
        protected virtual String TempXmlFullFileName
        {
            get
            {
                // The temp file is placed beside the target, for example cfg.xml.tmp, so the later
                // move stays within one directory.
                return this.XmlFullFileName + ".tmp";   // for temp save
            }
        }
        #endregion



        #region Serializable Functions

        public virtual bool Load()
        {
            bool bRC = false;

            StreamReader tr = null;
            try
            {
                _LastException = null;

                Object clone = null;
                // If the file is missing, clone stays null and CloneInfoFrom applies defaults, so
                // Load still returns true.
                if (File.Exists(XmlFullFileName))
                {
                    XmlSerializer reader = new XmlSerializer(this.GetType());

                    tr = new StreamReader(XmlFullFileName);
                    clone = reader.Deserialize(tr);

                    tr.Close();
                    tr.Dispose();
                }

                bRC = this.CloneInfoFrom(clone);
            }
            catch (Exception ex)
            {
                // The reader is closed here too, because the Close after Deserialize is skipped
                // when deserialization throws.
                _LastException = ex;
                bRC = false;

                try
                {
                    if (tr != null)
                    {
                        tr.Close();
                        tr.Dispose();
                    }
                }
                catch
                { }
            }

            return bRC;
        }


        public virtual bool Save()
        {
            bool bRC = false;

            StreamWriter tw = null;

            try
            {
                String full_FileName = this.XmlFullFileName;
                String tempfull_FileName = this.TempXmlFullFileName;

                _LastException = null;

                // Creates the folder so the temp file can be written on a first save.
                if (!Directory.Exists(_XmlPath))
                {
                    Directory.CreateDirectory(_XmlPath);
                }

                XmlSerializer writer = new XmlSerializer(this.GetType());

                // Serializing to the temp file first leaves the existing file untouched if
                // Serialize fails.
                tw = new StreamWriter(tempfull_FileName);
                writer.Serialize(tw, this);

                tw.Close();
                tw.Dispose();


                #region - setup for rename process -
                if (File.Exists(full_FileName) == true)
                {
                    File.Delete(full_FileName);
                }
                // Busy-waits until the deleted file no longer appears to exist, leaving the loop
                // on a timer check.
                DateTime start = DateTime.Now;
                do
                {
                    if (File.Exists(full_FileName) == false)
                        break;

                    TimeSpan ts = (DateTime.Now - start);
                    if (ts.Milliseconds >= 250)
                        break;  // timeout waiting for delete

                } while (true);
                #endregion


                // File.Move throws if the target still exists; the catch then records the error,
                // returns false and leaves the .tmp file in place.
                File.Move(tempfull_FileName, full_FileName);

                bRC = true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                bRC = false;

                try
                {
                    if (tw != null)
                    {
                        tw.Close();
                        tw.Dispose();
                    }
                }
                catch
                { }
            }

            return bRC;
        }



        [XmlIgnore]
        public virtual Exception LastException
        {
            get
            {
                return _LastException;
            }
        }


        /// <summary>
        /// Takes a null clone to mean there is no stored data and resets to defaults. Returns true
        /// unless copying or resetting throws.
        /// </summary>
        public virtual bool CloneInfoFrom(Object pClone)
        {
            bool bRC = false;
            try
            {
                _LastException = null;

                if (pClone != null)
                {
                    this.DoCloneInfoFrom(pClone);
                }
                else
                {
                    this.SetDefaultData();
                }

                bRC = true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                bRC = false;
            }
            return bRC;
        }
        #endregion
    }
}

/*
 * Holds the settings of one dispenser I/O point: a fixed meaning, an enabled flag and an
 * active-level flag, with change notification on the two editable flags. The meaning decides
 * whether the point is an input or an output and feeds DefaultMeaningStr, which builds a display
 * label from it. ToXElement and FromXElement persist the settings as XML. ToXElement writes
 * DefaultMeaning, but FromXElement reads back only IsEnabled and ActiveLevel24V, so the meaning is
 * never restored from XML.
 */
using System;
using System.Text;
using syriRo.Protocol;
using hStorageManagementPCL;
using System.Xml.Linq;
using hSharedStringsPCL;

namespace syriRo.Dispenser
{
    public class TELREVEXInputOutputConfiguration : hSynchronizableBaseItem
    {
        public E_SAETIOFlags DefaultMeaning { get; internal set; }
        public E_TELREVEXPhysicalInputStatusFlags IOFlag
        {
            // A plain numeric cast between two enums. It never throws, so an E_SAETIOFlags value
            // missing from E_TELREVEXPhysicalInputStatusFlags passes through as an unnamed number.
            get { try { return (E_TELREVEXPhysicalInputStatusFlags)DefaultMeaning; } catch { throw; } }
        }
        /// <summary>
        /// Compares the underlying integer value: below 40 is an input, 40 and above is an output,
        /// so a meaning with value 12 counts as an input.
        /// </summary>
        public bool IsInput { get { try { return (int)DefaultMeaning < 40; } catch { throw; } } }

        bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            // Notifies only on an actual change, so loading the same value again raises no
            // PropertyChanged.
            set { if (_IsEnabled != value) { _IsEnabled = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Starts as true, so a new item treats 24 V as the active level until it is set or loaded.
        /// </summary>
        bool _ActiveLevel24V = true;
        public bool ActiveLevel24V
        {
            get { return _ActiveLevel24V; }
            set { if (_ActiveLevel24V != value) { _ActiveLevel24V = value; OnPropertyChanged(); } }
        }
        
        public string TypeDescription { get { return (IsInput) ? hSharedStringsPCL.Properties.Resources.Input : hSharedStringsPCL.Properties.Resources.Output; } }

        public string DefaultMeaningStr
        {
            get
            {
                // Stays empty for any meaning not listed in the switch, and also when parsing
                // throws, because the catch logs the error and returns ret as it stood.
                string ret = "";
                try
                {
                    string str = DefaultMeaning.ToString(); int lsId = 0;
                    switch(DefaultMeaning)
                    {
                        case E_SAETIOFlags.ILevelSensor1:
                        case E_SAETIOFlags.ILevelSensor2:
                        case E_SAETIOFlags.ILevelSensor3:
                        case E_SAETIOFlags.ILevelSensor4:
                        case E_SAETIOFlags.ILevelSensor5:
                        case E_SAETIOFlags.ILevelSensor6:
                        case E_SAETIOFlags.ILevelSensor7:
                        case E_SAETIOFlags.ILevelSensor8:
                        case E_SAETIOFlags.ILevelSensor9:
                            // Takes the last character of the enum name: ILevelSensor7 gives
                            // "ILevelSensor7", then '7', then 7, so the label is the LevelSensor
                            // text followed by " 7".
                            lsId = int.Parse(str[str.Length - 1].ToString());
                            ret = string.Format("{0} {1}", hSharedStringsPCL.Properties.Resources.LevelSensor, lsId);
                            break;
                        case E_SAETIOFlags.ILevelSensor10:
                        case E_SAETIOFlags.ILevelSensor11:
                        case E_SAETIOFlags.ILevelSensor12:
                        case E_SAETIOFlags.ILevelSensor13:
                        case E_SAETIOFlags.ILevelSensor14:
                        case E_SAETIOFlags.ILevelSensor15:
                        case E_SAETIOFlags.ILevelSensor16:
                        case E_SAETIOFlags.ILevelSensor17:
                        case E_SAETIOFlags.ILevelSensor18:
                        case E_SAETIOFlags.ILevelSensor19:
                        case E_SAETIOFlags.ILevelSensor20:
                        case E_SAETIOFlags.ILevelSensor21:
                        case E_SAETIOFlags.ILevelSensor22:
                        case E_SAETIOFlags.ILevelSensor23:
                        case E_SAETIOFlags.ILevelSensor24:
                            // Two-digit sensors need the last two characters: ILevelSensor14 gives
                            // "14" and then 14, whereas the single-character rule above would give
                            // 4.
                            str = str.Substring(str.Length - 2, 2);
                            lsId = int.Parse(str);
                            ret = string.Format("{0} {1}", hSharedStringsPCL.Properties.Resources.LevelSensor, lsId);
                            break;


                        case E_SAETIOFlags.ICapOpened:
                        case E_SAETIOFlags.ICapClosed:
                        case E_SAETIOFlags.ICanSensor:
                        case E_SAETIOFlags.IElevatorDownSensor:
                        case E_SAETIOFlags.IElevatorUpSensor:
                        case E_SAETIOFlags.IElevatorUpCmdButton:
                        case E_SAETIOFlags.IElevatorDownCmdButton:
                        case E_SAETIOFlags.IElevatorEncoderPhaseB:
                        case E_SAETIOFlags.IPuncherSensor:
                        case E_SAETIOFlags.IPuncherButton:
                        case E_SAETIOFlags.IAvailable1:
                        case E_SAETIOFlags.IElevatorEncoderPhaseA:
                        case E_SAETIOFlags.IAnalogin:
                        case E_SAETIOFlags.OCap:
                        case E_SAETIOFlags.OElevator:
                        case E_SAETIOFlags.OOptAgitation:
                            // Drops the leading direction letter, so OCap becomes "Cap". That text
                            // is looked up as a shared string, and the stripped name itself is
                            // used when the lookup returns null or empty.
                            str = str.Remove(0, 1);
                            ret = SharedString.GetString(str);
                            if (string.IsNullOrEmpty(ret))
                                ret = str;
                            break;


                        default:
                            break;
                    }
                }
                catch (Exception ex){_Log.Error("Runtime error", ex);}
                return ret;
            }
        }

        #region IXElementSerializableItem Membri di

        public bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                XElement X = pArgs;
                // Accepts either the item's own element or a parent that contains it. If neither
                // matches, X is null, the casts below throw, and the method returns false.
                if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    X = pArgs.Element(this.ClassName);

                // The explicit bool casts throw on a missing or malformed element. If the second
                // cast fails, IsEnabled has already been applied, so a failed load can leave a
                // partial update.
                IsEnabled = (bool)X.Element("IsEnabled");
                ActiveLevel24V = (bool)X.Element("ActiveLevel24V");
                
                ret = true;
            }
            catch (Exception ex) { ret = false; _Log.Error("Runtime error", ex); }
            return ret;
        }

        public XElement ToXElement()
        {
            XElement ret = null;
            try
            {
                // DefaultMeaning is written as its enum name, and the booleans in the XML form
                // that the bool casts in FromXElement read back.
                ret = new XElement(this.ClassName,
                    new XElement("DefaultMeaning", DefaultMeaning),
                    new XElement("IsEnabled", IsEnabled),
                    new XElement("ActiveLevel24V", ActiveLevel24V)
                    );
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); ret = null; }
            // Returns null when building the element failed.
            return ret;
        }

        #endregion
    }
}

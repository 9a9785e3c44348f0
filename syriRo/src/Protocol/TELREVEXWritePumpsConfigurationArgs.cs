/*
 * Holds one timing record per pump circuit (acceleration and deceleration ramps, boost time,
 * start/stop speed) and converts it between XML and a 7-bytes-per-circuit device memory block. A
 * parent object with children reports a combined array built from every child's records. Without
 * children it works on its own array, which Initialize builds when the object is constructed.
 * FromXElement copies values into the existing items instead of replacing them.
 * PopulateWriteAreaByteArray and FromTELREVEXByteArray read and write the same byte layout at
 * fixed offsets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using syriRo.Dispenser;




namespace syriRo.Protocol
{
    public class TELREVEXWritePumpsConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Defaults to 24 and decides how many items Initialize creates and how many records the
        /// byte methods read and write.
        /// </summary>
        private int _NumberOfCircuits = 24;
        private TELREVEXPumpItemConfiguration[] _ConfigurationArray;

        public TELREVEXPumpItemConfiguration[] ConfigurationArray
        {
            get
            {
                // With children, the array is built anew on every read from each child's records
                // in child order, so writing into its slots does not reach this object's own
                // array. For example, two children with 24 circuits each give 48 entries.
                if (HasChilds)
                {
                    List<TELREVEXPumpItemConfiguration> _Configuration = new List<TELREVEXPumpItemConfiguration>();
                    foreach (var child in Childs)
                    {
                        if (child != null)
                        {
                            _Configuration.AddRange(((TELREVEXWritePumpsConfigurationArgs)child).ConfigurationArray);
                        }
                        else
                        {
                            // A missing child still takes up _NumberOfCircuits null slots, so the
                            // records of later children stay at the same positions.
                            _Configuration.AddRange(new TELREVEXPumpItemConfiguration[_NumberOfCircuits]);
                        }
                    }
                    return _Configuration.ToArray();
                }
                else
                {
                    return _ConfigurationArray;
                }
            }
            set
            {
                // Writes are ignored while children exist, because the getter never returns
                // _ConfigurationArray in that case. An array with the same items in the same order
                // does not raise a change notification.
                if (!HasChilds && !_ConfigurationArray.SequenceEqual(value))
                {
                    _ConfigurationArray = value;
                    OnPropertyChanged("ConfigurationArray");
                }
                return;
            }
        }

        public int NumberOfCircuits
        {
            get { return _NumberOfCircuits; }
            set
            {
                if (value != _NumberOfCircuits)
                {
                    _NumberOfCircuits = value;
                    OnPropertyChanged("NumberOfCircuits");
                }
                return;
            }
        }

        /// <summary>
        /// Accepts either the element named ClassName itself or a parent that contains it. Any
        /// exception, including a missing element or an index past the end of the array, is logged
        /// and turned into a false result.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool _Result = false;

            try
            {
                XElement _MyArgs = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    _MyArgs = pArgs.Element(ClassName);
                }
                NumberOfCircuits = (int)_MyArgs.Element("NumberOfCircuits");
                // The query is deferred, so each XML item is parsed only as the loop below
                // enumerates it.
                IEnumerable<TELREVEXPumpItemConfiguration> _MyElements = (from myItem in _MyArgs.Elements("ConfigurationArray").Elements("TELREVEXPumpConfiguration")
                                                                      select new TELREVEXPumpItemConfiguration()
                                                                      {
                                                                          AccelerationRamp = (Int16)(int)myItem.Element("AccelerationRamp"),
                                                                          DecelerationRamp = (Int16)(int)myItem.Element("DecelerationRamp"),
                                                                          BoostTimeDsec = (Int16)(int)myItem.Element("BoostTimeDsec"),
                                                                          StartStopSpeedRpm = (Int16)(int)myItem.Element("StartStopSpeedRpm")
                                                                      });
                int _MyIndex = 0;
                // Values are copied into the existing items by position, so the PropertyChanged
                // handlers attached in Initialize stay in place. Null slots, such as those
                // standing for a missing child, are skipped.
                foreach (TELREVEXPumpItemConfiguration _MyPumpConfiguration in _MyElements)
                {
                    TELREVEXPumpItemConfiguration _Target = ConfigurationArray[_MyIndex];
                    if (_Target != null)
                    {
                        _Target.AccelerationRamp = _MyPumpConfiguration.AccelerationRamp;
                        _Target.DecelerationRamp = _MyPumpConfiguration.DecelerationRamp;
                        _Target.BoostTimeDsec = _MyPumpConfiguration.BoostTimeDsec;
                        _Target.StartStopSpeedRpm = _MyPumpConfiguration.StartStopSpeedRpm;
                    }
                    _MyIndex++;
                }
                _Result = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                _Result = false;
            }

            return _Result;
        }

        public override XElement ToXElement()
        {
            XElement _Return = null;
            try
            {
                // NumberOfCircuits is written after the array; FromXElement looks elements up by
                // name, so this order does not matter when reading.
                _Return = new XElement(ClassName,
                    new XElement("ConfigurationArray",
                        from myVT in ConfigurationArray
                        select new XElement("TELREVEXPumpConfiguration",
                            new XElement("AccelerationRamp", myVT.AccelerationRamp),
                            new XElement("DecelerationRamp", myVT.DecelerationRamp),
                            new XElement("BoostTimeDsec", myVT.BoostTimeDsec),
                            new XElement("StartStopSpeedRpm", myVT.StartStopSpeedRpm)
                            )
                        ),
                    new XElement("NumberOfCircuits", _NumberOfCircuits)
                    );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                _Return = null;
            }
            return _Return;
        }

        /// <summary>
        /// Copies each item so the clone does not share pump records with this object. Errors are
        /// logged and then thrown again to the caller.
        /// </summary>
        public override object Clone()
        {
            try
            {
                TELREVEXWritePumpsConfigurationArgs _ToReturn = base.Clone() as TELREVEXWritePumpsConfigurationArgs;

                _ToReturn.ConfigurationArray = new TELREVEXPumpItemConfiguration[ConfigurationArray.Length];
                for (int i = 0; i < ConfigurationArray.Length; i++)
                {
                    _ToReturn.ConfigurationArray[i] = ConfigurationArray[i].Clone() as TELREVEXPumpItemConfiguration;
                }

                return _ToReturn;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw e;
            }
        }

        /// <summary>
        /// Each circuit takes 7 bytes: two for the acceleration ramp, two for the deceleration
        /// ramp, one for the boost time and two for the start/stop speed. For example, circuit
        /// index 3 starts at 21: acceleration at 21–22, deceleration at 23–24, boost at 25 and
        /// speed at 26–27. Only this object's own array is filled, and any failure returns false
        /// without logging.
        /// </summary>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool _Result = false;

            try
            {
                /* se calcula la dirección de inicio del array de [PumpNumber]
                   * dentro de la estructura en memoria del micro. a partir de ahí
                   * se copia el número de bytes que conforman el registro. */
                for (int i = 0; i < _NumberOfCircuits; i++)
                {
                    _ConfigurationArray[i].AccelerationRamp = pTELREVEXResult.GetInt16FromSubByteArray((i * 7), 2);
                    _ConfigurationArray[i].DecelerationRamp = pTELREVEXResult.GetInt16FromSubByteArray((i * 7) + 2, 2);
                    _ConfigurationArray[i].BoostTimeDsec = pTELREVEXResult.GetIntFromSubByteArray((i * 7) + 4, 1);
                    _ConfigurationArray[i].StartStopSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray((i * 7) + 5, 2);
                }

                _Result = true;
            }
            catch
            {
                _Result = false;
            }

            return _Result;
        }

        /// <summary>
        /// Writes the same 7-byte layout that FromTELREVEXByteArray reads, so a block written here
        /// reads back at the same offsets. Exceptions pass to the caller.
        /// </summary>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                for (int i = 0; i < _NumberOfCircuits; i++)
                {
                    pArgs.SetInt16InSubByteArray(_ConfigurationArray[i].AccelerationRamp, (i * 7), 2);
                    pArgs.SetInt16InSubByteArray(_ConfigurationArray[i].DecelerationRamp, (i * 7) + 2, 2);
                    pArgs.SetIntInSubByteArray(_ConfigurationArray[i].BoostTimeDsec, (i * 7) + 4, 1);
                    pArgs.SetInt16InSubByteArray(_ConfigurationArray[i].StartStopSpeedRpm, (i * 7) + 5, 2);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Pump numbers start at 1, so pump 1 is index 0. A number outside 1..array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public TELREVEXPumpItemConfiguration GetPumpConfiguration(int pPumpNumber)
        {
            try
            {
                return _ConfigurationArray[pPumpNumber - 1];
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the stored item at the 1-based position with the given object itself; no copy
        /// is made.
        /// </summary>
        public void SetPumpConfiguration(int pPumpNumber, TELREVEXPumpItemConfiguration pValue)
        {
            try
            {
                _ConfigurationArray[pPumpNumber - 1] = pValue;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each new item's PropertyChanged is routed to OnChild_PropertyChanged, so a change to a
        /// single pump's value is reported through this object.
        /// </summary>
        private void Initialize()
        {
            try
            {
                _ConfigurationArray = new TELREVEXPumpItemConfiguration[NumberOfCircuits];
                for (int i = 0; i < _ConfigurationArray.Length; i++)
                {
                    TELREVEXPumpItemConfiguration _Config = new TELREVEXPumpItemConfiguration();
                    _ConfigurationArray[i] = _Config;
                    _Config.PropertyChanged += OnChild_PropertyChanged;
                }
            }
            catch
            {
                throw;
            }
        }










        /// <summary>
        /// With no arguments the object has 24 circuits and no refresh driver.
        /// </summary>
        public TELREVEXWritePumpsConfigurationArgs() : this(24) { }

        public TELREVEXWritePumpsConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this(24, pRefreshDrv) { }

        public TELREVEXWritePumpsConfigurationArgs(int pNumberOfCircuits) : this(pNumberOfCircuits, null)
        { }

        public TELREVEXWritePumpsConfigurationArgs(int pNumberOfCircuits, hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            // The circuit count has to be set before Initialize, because Initialize sizes the
            // array from NumberOfCircuits.
            NumberOfCircuits = pNumberOfCircuits;
            FileName = "PumpsConfiguration.xml";
            // A null driver leaves RefreshDrv as the base class set it.
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
            /* Inicializamos el array interno. */
            Initialize();
        }





        public override int TELREVEXAddress
        {
            get { return 229; }
        }

        /// <summary>
        /// For example, 24 circuits × 7 bytes gives 168 bytes, which matches the offsets the byte
        /// methods use.
        /// </summary>
        public override int SAETNOfBytes
        {
            get { return _NumberOfCircuits * 7; }
        }



        #region IHasEEPromSection Members

        /// <summary>
        /// Marks this block as belonging to the ConfigProducts EEPROM section.
        /// </summary>
        public hCommunicationProtocol.TELREVEX.E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.ConfigProducts; }
        }

        #endregion
    }
}

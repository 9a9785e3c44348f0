/*
 * Keeps a list of dispenser-controller drivers, built by ReInitialize through the hiding Add.
 * Open, close, read, write and save calls go to one driver by index, or to all of them when the
 * index is negative. The _SameComPort flag is set before drivers are added; with it on, later
 * ModBus entries are created on the first driver's SP, and OpenConnection opens ModBus drivers on
 * that same port. The single-result overloads called with a negative index call every driver and
 * return the result at the list's NotOkIndex. ReInitialize is refused while IsConnected is true,
 * so connections must be closed before the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Holds one driver per dispenser controller. When SameComPort is set, the GARDENIA ModBus drivers
    /// share the serial port of the first item in the list.
    /// </summary>
    public class TelrevexGardeniaDrvList : List<ITelrevexGardeniaMasterDrv>, IDisposable
    {
        #region ----------- PRIVATE VARIABLES -----------
        /// <summary>
        /// Set only by ReInitialize; Add and OpenConnection read it to decide whether ModBus
        /// drivers reuse the first driver's SP.
        /// </summary>
        private bool _SameComPort = false;
        #endregion ----------- PRIVATE VARIABLES -----------

        #region ----------- CONSTRUCTORS -----------
        public TelrevexGardeniaDrvList() : this(1, false) { }

        public TelrevexGardeniaDrvList(int pCount) : this(pCount, false) { }

        public TelrevexGardeniaDrvList(int pCount, bool pSameComPort)
        {
            try
            {
                // Every constructor reaches ReInitialize with the TELREVEX_MPUSB type, so a new
                // list holds pCount USB drivers with port sharing off.
                ReInitialize(pCount, pSameComPort);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public TelrevexGardeniaDrvList(bool pSameComPort) : this(1, false) { }
        #endregion ----------- CONSTRUCTORS -----------

        #region ----------- PUBLIC PROPERTIES -----------
        public bool SameComPort { get { return _SameComPort; } }
        /// <summary>
        /// True only when the list is non-empty and each driver reports IsOpen; an empty list gives
        /// false, which lets ReInitialize rebuild it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool vWReturn = false;
                try
                {
                    if (this.Count > 0)
                    {
                        vWReturn = true;
                        // The & vWReturn term ends the loop at the first closed driver, so later
                        // drivers are not queried.
                        for (int i = 0; i < Count & vWReturn; i++)
                            vWReturn = this[i].IsOpen;
                    }
                }
                catch
                {
                    // If reading IsOpen throws, the value reached so far is returned, which is
                    // true only when every earlier driver was open.
                    return vWReturn;
                }

                return vWReturn;
            }
        }

        /// <summary>
        /// Builds a fresh SPDiagnostic and adds each driver's seven counters into it, so the totals
        /// cover all drivers; an empty list gives the new object's initial counters.
        /// </summary>
        public SPDiagnostic MSGDiagnostic
        {
            get
            {
                try
                {
                    SPDiagnostic vWReturn = new SPDiagnostic();

                    for (int i = 0; i < Count; i++)
                    {
                        vWReturn.CRCErrors += this[i].MSGDiagnostic.CRCErrors;
                        vWReturn.ExecutedMSG += this[i].MSGDiagnostic.ExecutedMSG;
                        vWReturn.NackErrors += this[i].MSGDiagnostic.NackErrors;
                        vWReturn.NoAnswerErrors += this[i].MSGDiagnostic.NoAnswerErrors;
                        vWReturn.NotExecutedMSG += this[i].MSGDiagnostic.NotExecutedMSG;
                        vWReturn.OtherErrors += this[i].MSGDiagnostic.OtherErrors;
                        vWReturn.SentMSG += this[i].MSGDiagnostic.SentMSG;
                    }

                    return vWReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion ----------- PUBLIC PROPERTIES -----------

        /// <summary>
        /// Defaults to TELREVEX_MPUSB, which always forces SameComPort off.
        /// </summary>
        public void ReInitialize(int pCount, bool pSameComPort)
        {
            try
            {
                ReInitialize(E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB, pCount, pSameComPort);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReInitialize(E_TelrevexGardeniaCommunicationType pCommunicationType, int pCount, bool pSameComPort)
        {
            try
            {
                // Only a fully open list is refused with InvalidOperationException; a partly open
                // one falls through and has all its drivers closed, with close errors ignored.
                if (!IsConnected)
                {
                    try { CloseConnection(); } catch { }
                    this.Clear();
                    // The flag must be set before the Add loop, because Add reads it; Clear above
                    // makes Count zero, so the first added driver is kept as passed.
                    if (pCommunicationType == E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB)
                        _SameComPort = false;
                    else
                        _SameComPort = pSameComPort;

                    // Example: GARDENIA_ModBus, pCount 3, sharing on gives index 0 a default
                    // GARDENIAMasterDrv, then indexes 1 and 2 become GARDENIAMasterDrv(2, SP) and
                    // GARDENIAMasterDrv(3, SP), both built on index 0's SP.
                    for (int i = 0; i < pCount; i++)
                        this.Add(pCommunicationType);
                }
                else
                    throw new InvalidOperationException();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CloseConnection()
        {
            try
            {
                CloseConnection(-1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A negative index closes every driver in list order, stopping at the first one that
        /// throws; a non-negative index out of range makes the List indexer throw.
        /// </summary>
        public void CloseConnection(int pIndex)
        {
            try
            {
                if (pIndex < 0)
                    foreach (ITelrevexGardeniaMasterDrv item in this)
                        item.CloseConnection();
                else
                    this[pIndex].CloseConnection();

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public bool OpenConnection()
        {
            return OpenConnection(-1);
        }

        public bool OpenConnection(int pIndex)
        {
            bool vWReturn = false;
            try
            {
                // Drivers are opened in list order; once one fails, the remaining ones are skipped
                // and drivers already opened stay open.
                if (pIndex < 0)
                {
                    vWReturn = true;
                    foreach (ITelrevexGardeniaMasterDrv item in this)
                    {
                        if (vWReturn)
                        {
                            bool vWOpenOk = false;
                            // With sharing on and both this item and the first driver ModBus, the
                            // item opens on the first driver's SP; index 0 itself takes this
                            // branch with its own SP.
                            if (_SameComPort && item.CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus
                                && this[0].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus)
                                vWOpenOk = ((GARDENIAMasterDrv)item).OpenConnection(((GARDENIAMasterDrv)this[0]).SP);
                            else
                                vWOpenOk = item.OpenConnection();

                            if (!vWOpenOk)
                                vWReturn = false;
                        }
                    }
                }
                else
                {
                    // pIndex > 0 keeps index 0 on its plain OpenConnection; an out-of-range index
                    // throws inside the try and becomes false.
                    if (_SameComPort && pIndex > 0 && this[pIndex].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus
                        && this[0].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus)
                        vWReturn = ((GARDENIAMasterDrv)this[pIndex]).OpenConnection(((GARDENIAMasterDrv)this[0]).SP);
                    else
                        vWReturn = this[pIndex].OpenConnection();
                }
            }
            catch
            {
                // Any exception, including one from a cast, is turned into a false result rather
                // than thrown.
                vWReturn = false;
            }

            return vWReturn;
        }

        public TelrevexGardeniaReadAreaResult ReadArea(int pIndex, TelrevexGardeniaReadAreaArgs pReadArea)
        {
            try
            {
                TelrevexGardeniaReadAreaResult vWReturn = new TelrevexGardeniaReadAreaResult();
                // A non-negative index reads one driver. A negative one reads all drivers and
                // returns the entry at the list's NotOkIndex, or the newly constructed result when
                // NotOkIndex is negative.
                if (pIndex >= 0)
                    vWReturn = this[pIndex].ReadArea(pReadArea);
                else
                {
                    TelrevexGardeniaReadAreaResultList vWList = this.ReadArea(pReadArea);

                    int vWIndex = vWList.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = vWList[vWIndex];
                }

                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads each driver in list order, so result i belongs to driver i; an exception from any
        /// driver propagates and the partial list is lost.
        /// </summary>
        public TelrevexGardeniaReadAreaResultList ReadArea(TelrevexGardeniaReadAreaArgs pReadArea)
        {
            try
            {
                TelrevexGardeniaReadAreaResultList vWReturn = new TelrevexGardeniaReadAreaResultList();
                for (int i = 0; i < this.Count; i++)
                    vWReturn.Add(this[i].ReadArea(pReadArea));

                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public SendMessageResult WriteArea(int pIndex, TelrevexGardeniaWriteAreaArgs pWriteArea)
        {
            try
            {
                SendMessageResult vWReturn = new SendMessageResult();
                // Same index rule as ReadArea: a negative index writes to every driver and returns
                // the entry at NotOkIndex, otherwise a new default result.
                if (pIndex >= 0)
                    vWReturn = this[pIndex].WriteArea(pWriteArea);
                else
                {
                    SendMessageResultList vWList = this.WriteArea(pWriteArea);

                    int vWIndex = vWList.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = vWList[vWIndex];
                }

                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the same area to each driver in list order, one result per driver; an empty list
        /// returns an empty result list.
        /// </summary>
        public SendMessageResultList WriteArea(TelrevexGardeniaWriteAreaArgs pWriteArea)
        {
            try
            {
                SendMessageResultList vWReturn = new SendMessageResultList();
                for (int i = 0; i < this.Count; i++)
                    vWReturn.Add(this[i].WriteArea(pWriteArea));

                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// GARDENIA controllers are saved by writing a single bit. TELREVEX controllers use their own save
        /// command. Any other type returns a default result.
        /// </summary>
        public SendMessageResult SaveOnEEProm(int pIndex)
        {
            try
            {
                SendMessageResult vWReturn = new SendMessageResult();
                if (pIndex >= 0)
                {
                    switch (this[pIndex].CommunicationType)
                    {
                        case E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus:
                            // Both overloads pass the same bit address and value; the cast throws
                            // if a ModBus-typed driver is not a GARDENIAMasterDrv.
                            vWReturn = ((GARDENIAMasterDrv)this[pIndex]).WriteSingleBit(new ModBusWriteSingleBitArgs(9149, true));
                            break;
                        case E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB:
                            vWReturn = ((TELREVEXMasterDrv)this[pIndex]).SaveDataOnEEProm();
                            break;
                    }
                }
                else
                {
                    // A negative index saves on every driver and returns the entry at NotOkIndex,
                    // or the new default result.
                    SendMessageResultList vWList = this.SaveOnEEProm();

                    int vWIndex = vWList.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = vWList[vWIndex];
                }

                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public SendMessageResultList SaveOnEEProm()
        {
            try
            {
                SendMessageResultList vWReturn = new SendMessageResultList();
                for (int i = 0; i < this.Count; i++)
                {
                    // A driver whose type matches neither case adds no entry, so list positions
                    // would then stop lining up with driver indexes.
                    switch (this[i].CommunicationType)
                    {
                        case E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus:
                            GARDENIAMasterDrv vWAEC = (GARDENIAMasterDrv)this[i];
                            vWReturn.Add(vWAEC.WriteSingleBit(new ModBusWriteSingleBitArgs(9149, true)));
                            break;
                        case E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB:
                            TELREVEXMasterDrv vWSAET = (TELREVEXMasterDrv)this[i];
                            vWReturn.Add(vWSAET.SaveDataOnEEProm());
                            break;
                    }
                }
                return vWReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int[] GetAvailablePortNumbers()
        {
            try
            {
                List<int> vWReturn = new List<int>();

                // USB devices are numbered -1, -2 and so on; for example, two devices plus COM3
                // and COM10 give [-1, -2, 3, 10].
                int vWDevCount = TELREVEXMasterDrv.GetDeviceCount();
                for (int i = 0; i < vWDevCount; i++)
                    vWReturn.Add(-(i + 1));

                string[] vWPorts = SerialMasterDrv.GetPortNames();
                for (int i = 0; i < vWPorts.Length; i++)
                {
                    try
                    {
                        // The first three characters are dropped and the rest is parsed, so COM7
                        // gives 7; names that are too short, or not numeric after the prefix,
                        // throw and are skipped.
                        int vWComPort = int.Parse(vWPorts[i].Substring(3, vWPorts[i].Length - 3));
                        vWReturn.Add(vWComPort);
                    }
                    catch
                    {
                    }
                }

                return vWReturn.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int[] GetAvailablePortNumbers(bool pOnlyNotUsed)
        {
            try
            {
                List<int> vWReturn = new List<int>();

                vWReturn.AddRange(GetAvailablePortNumbers());

                // With pOnlyNotUsed, a number is removed when any open driver's PortNumber equals
                // it; closed drivers do not reserve their port.
                if (pOnlyNotUsed)
                {
                    // The walk runs backward so RemoveAt does not shift entries not yet checked,
                    // and vWFound stops the inner loop so each entry is removed at most once.
                    for (int i = vWReturn.Count - 1; i >= 0; i--)
                    {
                        bool vWFound = false;
                        for (int j = 0; j < this.Count && !vWFound; j++)
                        {
                            if (this[j].IsOpen && this[j].PortNumber == vWReturn[i])
                            {
                                vWFound = true;
                                vWReturn.RemoveAt(i);
                            }
                        }
                    }
                }

                return vWReturn.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This hides List.Add, so it runs only when called through a TelrevexGardeniaDrvList reference.
        /// With sharing on and a ModBus first driver, any non-USB item passed in is discarded. It
        /// is replaced by an GARDENIAMasterDrv built with the 1-based position and the first driver's
        /// SP.
        /// </summary>
        new public void Add(ITelrevexGardeniaMasterDrv item)
        {
            try
            {
                // The first driver, any driver when sharing is off, and every TELREVEX_MPUSB
                // driver are added as passed.
                if (this.Count == 0 || !_SameComPort || item.CommunicationType == E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB)
                    base.Add(item);
                else if (this[0].CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus)
                {
                    GARDENIAMasterDrv vWSrc = (GARDENIAMasterDrv)this[0];
                    // Example: with two drivers present the replacement is GARDENIAMasterDrv(3,
                    // SP); the passed item is neither added nor closed here.
                    base.Add(new GARDENIAMasterDrv(this.Count + 1, vWSrc.SP));
                }
                else
                    base.Add(item);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(E_TelrevexGardeniaCommunicationType pType)
        {
            try
            {
                // Each call goes through the hiding Add above, so sharing may replace the new
                // default driver; a type matching neither case adds nothing.
                switch (pType)
                {
                    case E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus:
                        Add(new GARDENIAMasterDrv());
                        break;
                    case E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB:
                        Add(new TELREVEXMasterDrv());
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// If closing any driver throws, the empty catch ends Dispose before Clear, so the items
        /// stay in the list.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CloseConnection();
                Clear();
            }
            catch { }
        }
    }
}

using System;
using System.Threading.Tasks;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public abstract partial class TELREVEXBaseRefreshableWriteableArea : TELREVEXBaseRefreshableArea, ISAETWriteableArea
    {
        #region Fields

        private bool _WriteOnChanges = false;
        /// <summary>
        /// If True the class that writes on changes
        /// </summary>
        public bool WriteOnChanges
        {
            get
            {
                return _WriteOnChanges;
            }
            set
            {
                if (_WriteOnChanges != value)
                {
                    _WriteOnChanges = value;
                    // The flag is pushed down to all children, which must all be writeable areas
                    // or the cast throws.
                    if (HasChilds)
                        foreach (TELREVEXBaseRefreshableWriteableArea childItem in Childs)
                            childItem.WriteOnChanges = value;
                    OnPropertyChanged("WriteOnChanges");
                    // Turning the flag on flushes any pending write synchronously.
                    if (_WriteOnChanges && _NeedToWrite && !IsBroadcast)
                        WriteOnDevice();
                }
            }
        }

        private bool _NeedToWrite = false;
        /// <summary>
        /// If True means that the class has Read data from the device or Changed its Childs Data
        /// </summary>
        public bool NeedToWrite
        {
            get
            {
                // 30/10/2020 the broadcast by default disable this property
                return _NeedToWrite && !IsBroadcast;
            }
            set
            {
                bool needToWrite2 = false;
                // 30/10/2020 the broadcast by default disable this property
                if (!IsBroadcast && _NeedToWrite != value)
                {
                    _NeedToWrite = value;
                    needToWrite2 = true;
                    OnPropertyChanged("NeedToWrite");
                }
                // if the On Device is not executed and the write flag is true, then try to write anyway
                if ((needToWrite2 && _NeedToWrite) || (_NeedToWrite && !CmdExecuted))
                {
                    if (_WriteOnChanges && _NeedToWrite && !IsBroadcast)
                        WriteOnDeviceAsync();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the payload bytes of the write arguments; each writeable area lays out its own.
        /// </summary>
        public virtual void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
        }

        public virtual TelrevexSTMWriteAreaArgs ToTELREVEXWriteAreaArgs()
        {
            try
            {
                TelrevexSTMWriteAreaArgs res = new TelrevexSTMWriteAreaArgs(TELREVEXAddress, SAETNOfBytes);
                PopulateWriteAreaByteArray(res);
                return res;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// this method writes the current item on the microcontroller (if any)
        /// </summary>
        public virtual ISAETCmdResult WriteOnDevice()
        {
            ISAETCmdResult res = this;
            try
            {
                if (_RefreshDrv != null && _RefreshDrv.IsConnected)
                {
                    // Cleared before writing so the property change is raised; on failure only the
                    // field is set back, which raises no notification and triggers no further
                    // write.
                    NeedToWrite = false;
                    res = _RefreshDrv.WriteArea(this);
                    if (!res.CmdExecuted)
                    {
                        _NeedToWrite = true;
                    }
                }
                else
                {
                    // Errors are recorded on this object, which is returned in place of a driver
                    // result.
                    res.ErrorCode = E_TelrevexSTMErrorCodes.GenericError;
                    _Log.Warn("Cannot refresh without a connected driver");
                }
            }
            catch (Exception ex)
            {
                res.ErrorCode = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        // this method writes the current item on the microcontroller (if any) Async
        public async Task<ISAETCmdResult> WriteOnDeviceAsync()
        {
            // Yield makes the method return to the caller before any work starts, even when called
            // synchronously.
            await Task.Yield();
            return await Task.Run(() =>
            {
                return WriteOnDevice();
            });
        }

        // this method writes the child item at the given index on the microcontroller (if any) Async
        public async Task<ISAETCmdResult> WriteOnDeviceAsync(int pBoardIndex)
        {
            try
            {
                // A child that is not a writeable area yields null here, which throws and is
                // logged.
                return await (Childs[pBoardIndex] as TELREVEXBaseRefreshableWriteableArea).WriteOnDeviceAsync();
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

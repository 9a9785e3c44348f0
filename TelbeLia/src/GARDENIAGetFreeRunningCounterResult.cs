/*
 * Holds a device's free-running counter, decoded from either a Modbus word list or an MPUSB byte
 * array. FromTelrevexGardeniaReadAreaResult copies the reply's outcome fields and then, only for
 * an Ok reply, picks the decoder by communication type. The address properties say where the
 * counter is read: two Modbus words from GARDENIA-V address 0x71, or SAETNOfBytes (4) bytes at
 * TELREVEXAddress 0xf3.
 */
namespace TelbeLia
{
    using HERO_MPUSBDrv;
    using VelvoVex;

    public class GARDENIAGetFreeRunningCounterResult : GARDENIACmdResult, IGetFreeRunningCounterResult, ITelrevexGardeniaReadableArea, IGetTelrevexGardeniaAddress, IGetGARDENIAAddress, IGetTELREVEXAddress
    {
        private int _FreeRunningCounter;

        public int FreeRunningCounter
        {
            get
            {
                return this._FreeRunningCounter;
            }
            set
            {
                this._FreeRunningCounter = value;
            }
        }

        public bool FromMemoryWordList(MemoryWordList pWordList)
        {
            bool ok = false;
            try
            {
                // The counter is the word list's combined unsigned value, taken with no masking.
                this._FreeRunningCounter = (int) pWordList.UnsignedNumericValue;
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromMPUSBByteArray(MPUSBReadAreaResult pMPUSBResult)
        {
            bool ok = false;
            try
            {
                // Reads all NOfBytes of the reply as one integer from offset 0, so the four bytes
                // given by SAETNOfBytes make up the whole counter.
                this._FreeRunningCounter = pMPUSBResult.GetIntFromSubByteArray(0, pMPUSBResult.NOfBytes);
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromTelrevexGardeniaReadAreaResult(TelrevexGardeniaReadAreaResult pReadAreaResult)
        {
            bool ok = false;
            try
            {
                // The outcome fields are copied even when the reply failed, and ok is already
                // true. A non-Ok reply therefore returns true with the counter unchanged, and so
                // does an unrecognised communication type. Only a decoder failure or an exception
                // returns false.
                this._SendMsgResult = pReadAreaResult;
                this._eResult = this._SendMsgResult.eResult;
                base._NACKErrorCode = this._SendMsgResult.NackErrorCode;
                this._RunTimeException = this._SendMsgResult.RunTimeException;
                this._CmdExecuted = this._SendMsgResult.eResult == VelvoVex.E_MessageResult.Ok;
                ok = true;
                if (pReadAreaResult.eResult == VelvoVex.E_MessageResult.Ok)
                {
                    switch (pReadAreaResult.CommunicationType)
                    {
                        case E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus:
                            ok = this.FromMemoryWordList(pReadAreaResult.WordList);
                            break;

                        case E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB:
                            ok = this.FromMPUSBByteArray(pReadAreaResult.TelrevexResult);
                            break;
                    }
                }
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public int ModBusStartingAddress
        {
            get
            {
                // The Modbus address is derived from GARDENIA-V address 0x71 through the conversion
                // helper.
                return GARDENIAModBusAddressConversion.GetModBusStartingAddress(this.ModBusAECVStartingAddress);
            }
        }

        public int ModBusNOfWords
        {
            get
            {
                // Two 16-bit Modbus registers hold the 32-bit counter, which matches the four
                // bytes of SAETNOfBytes.
                return 2;
            }
        }

        public int ModBusAECVStartingAddress
        {
            get
            {
                return 0x71;
            }
        }

        public override string ToString()
        {
            // Shows only the counter value, not the command outcome.
            return this._FreeRunningCounter.ToString();
        }

        public bool GARDENIAAvailable
        {
            get
            {
                return true;
            }
        }

        public bool TELREVEXAvailable
        {
            get
            {
                return true;
            }
        }

        public int TELREVEXAddress
        {
            get
            {
                return 0xf3;
            }
        }

        public int SAETNOfBytes
        {
            get
            {
                return 4;
            }
        }
    }
}

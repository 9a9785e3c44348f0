/*
 * Describes the deceleration ramp of one pump, selected by a one-based Circuit number, and writes
 * it as a 2-byte value. The board, the pump index on that board and the device address are all
 * derived from Circuit through TELREVEXBoardIndexCircuits. They are recomputed on every read, so
 * changing Circuit, directly or through CircuitIndex, is how the write target moves.
 */
using hCommunicationProtocol.TELREVEX;
using System.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteSinglePumpDecelerationRampDataArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteSinglePumpDecelerationRampDataArgs>
    {
        public TELREVEXWriteSinglePumpDecelerationRampDataArgs()
        {
        }

        int _Circuit;
        public int PumpNumberOnBoard
        {
            get
            {
                // The same circuit is passed to the constructor and to the initializer; the
                // derived numbers come from TELREVEXBoardIndexCircuits.
                TELREVEXBoardIndexCircuits rBIC = new TELREVEXBoardIndexCircuits(_Circuit)
                {
                    Circuit = _Circuit,
                };
                return rBIC.PumpNumberOnBoard;
            }
        }

        public int PumpIndexOnBoard
        {
            get
            {
                // Each getter builds a fresh TELREVEXBoardIndexCircuits, so no derived value is
                // cached between Circuit changes.
                TELREVEXBoardIndexCircuits rBIC = new TELREVEXBoardIndexCircuits(_Circuit)
                {
                    Circuit = _Circuit,
                };
                return rBIC.PumpIndexOnBoard;
            }
        }

        public override int BoardIndex
        {
            get
            {
                TELREVEXBoardIndexCircuits rBIC = new TELREVEXBoardIndexCircuits(_Circuit)
                {
                    Circuit = _Circuit,
                };
                return rBIC.BoardIndex;
            }
            set
            {
            }
        }

        public int Circuit
        {
            get
            {
                return _Circuit;
            }
            set
            {
                if (_Circuit != value)
                {
                    _Circuit = value;
                    OnPropertyChanged("Circuit");
                    // Every derived property reads _Circuit, so each one gets its own change event
                    // whenever Circuit changes.
                    OnPropertyChanged("PumpNumberOnBoard");
                    OnPropertyChanged("PumpIndexOnBoard");
                    OnPropertyChanged("BoardIndex");
                    OnPropertyChanged("CircuitIndex");
                }
            }
        }

        public int CircuitIndex
        {
            get
            {
                // Zero-based view of Circuit: Circuit 1 gives 0. Setting CircuitIndex to 4 sets
                // Circuit to 5 and raises all its events.
                return (Circuit - 1);
            }
            set
            {
                Circuit = (value + 1);
            }
        }

        /// <summary>
        /// Defaults to 2000 until a value is assigned.
        /// </summary>
        short _DecelerationRamp = 2000;
        public short DecelerationRamp
        {
            get
            {
                return _DecelerationRamp;
            }
            set
            {
                if (_DecelerationRamp != value)
                {
                    _DecelerationRamp = value;
                    OnPropertyChanged("DecelerationRamp");
                }
            }
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Two bytes at offset 0 of this pump's area, matching SAETNOfBytes.
                pArgs.SetInt16InSubByteArray(DecelerationRamp, 0, 2);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// start address (TELREVEX)
        /// byte 0 and 1 are invalid
        /// from byte 2 a new data for another pump per 7 bytes only decelleration ramp
        /// </summary>
        public override int TELREVEXAddress
        {
            get
            {
                // Skips the two leading bytes, then steps 7 bytes per pump. PumpIndexOnBoard 0
                // gives 231, 1 gives 238 and 3 gives 252.
                return 229 + 2 + (7 * PumpIndexOnBoard);
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                return 2;
            }
        }
    }
}

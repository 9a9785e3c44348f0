using System;

namespace syriRo.Protocol
{
    /// <summary>
    /// Splits a dispenser-wide circuit into its board and its pump on that board. Each board
    /// drives 24 pumps: circuit 1 is pump 1 of board 0, circuit 25 is pump 1 of board 1.
    /// </summary>
    public class TELREVEXBoardIndexCircuits
    {
        public const int PumpsPerBoard = 24;

        public TELREVEXBoardIndexCircuits()
        {
        }

        public TELREVEXBoardIndexCircuits(int pCircuit)
        {
            Circuit = pCircuit;
        }

        /// <summary>
        /// 1-based circuit number over all boards.
        /// </summary>
        public int Circuit { get; set; }

        /// <summary>
        /// 0-based circuit index over all boards.
        /// </summary>
        public int CircuitIndex
        {
            get { return Circuit - 1; }
            set { Circuit = value + 1; }
        }

        public virtual int BoardIndex
        {
            get { return CircuitIndex / PumpsPerBoard; }
        }

        public int PumpIndexOnBoard
        {
            get { return CircuitIndex % PumpsPerBoard; }
        }

        public int PumpNumberOnBoard
        {
            get { return PumpIndexOnBoard + 1; }
        }
    }
}

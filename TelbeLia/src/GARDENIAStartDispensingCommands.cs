/*
 * Turns a start, end or abort request into writes to each board through the parent dispenser's
 * board command driver. A volumetric dispense writes the start-dispensing command, and a
 * gravimetric one sets or resets the enable-cycle flag. The board index and dispensing type are
 * fixed at construction, and all three public calls go through the same board loop in Write.
 */
using System;
using hDispenserInterfaces;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Starts, ends and aborts a dispense on a board: the start command for a volumetric dispense, the
    /// enable-cycle flag for a gravimetric one. A negative board index means every board.
    /// </summary>
    public class GARDENIAStartDispensingCommands
    {
        private readonly GARDENIADispenser _Parent;
        private readonly int _BoardIndex;
        private readonly E_DispensingType _DispensingType;

        public GARDENIAStartDispensingCommands(GARDENIADispenser pParent) : this(pParent, -1) { }

        /// <summary>
        /// With no type given, the dispense is volumetric, and with no board given it is -1.
        /// </summary>
        public GARDENIAStartDispensingCommands(GARDENIADispenser pParent, int pBoardIndex) : this(pParent, pBoardIndex, E_DispensingType.Volumetric) { }

        public GARDENIAStartDispensingCommands(GARDENIADispenser pParent, int pBoardIndex, E_DispensingType pDispensingType)
        {
            _Parent = pParent;
            _BoardIndex = pBoardIndex;
            _DispensingType = pDispensingType;
        }

        public int BoardIndex { get { return _BoardIndex; } }

        /// <summary>
        /// Walks boards first..last and stops at the first result that is not Ok, returning it, so
        /// later boards are not written. With a negative index and no boards, last is -1, the loop
        /// never runs and Ok is returned.
        /// </summary>
        private GARDENIACmdResult Write(bool pStart)
        {
            GARDENIABoardCmdDrv drv = _Parent.BoardCmdDrv;
            GARDENIACmdResult r = new GARDENIACmdResult(E_MessageResult.Ok);
            int first = _BoardIndex < 0 ? 0 : _BoardIndex, last = _BoardIndex < 0 ? drv.SPDrv.Count - 1 : _BoardIndex;
            for (int b = first; b <= last && r.eResult == E_MessageResult.Ok; b++)
            {
                if (_DispensingType == E_DispensingType.Gravimetric)
                    r = pStart ? drv.SetGravimetricDispenseEnableCycle(b) : drv.ResetGravimetricDispenseEnableCycle(b);
                else
                    r = drv.WriteStartDispensing(new GARDENIAWriteStartDispensingArgs(pStart, b));
            }
            return r;
        }

        public GARDENIACmdResult StartDispense() { return Write(true); }

        public GARDENIACmdResult EndOfDispense() { return Write(false); }

        /// <summary>Stops the dispense on the boards: the start command (and the gravimetric cycle) cleared.</summary>
        public GARDENIACmdResult AbortDispense()
        {
            GARDENIACmdResult r = Write(false);
            // Only a non-gravimetric abort on USB also clears the gravimetric cycle, judged by the
            // first board's type alone. That second write's result is dropped.
            if (_DispensingType != E_DispensingType.Gravimetric && _Parent.BoardCmdDrv.SPDrv.Count > 0
                && _Parent.BoardCmdDrv.SPDrv[0].CommunicationType == E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB)
                new GARDENIAStartDispensingCommands(_Parent, _BoardIndex, E_DispensingType.Gravimetric).Write(false);
            return r;
        }
    }
}

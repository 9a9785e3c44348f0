/*
 * Computes per-board limits on how many pumps may run at once during volumetric dispensing, and
 * sends them through the parent dispenser's board command driver. The limits come from the
 * parent's settings. PrepareBeforeToStart clears each entry's tracked progress and recorded limit,
 * then runs Refresh, which can be called again as dispensing advances. Refresh caps each active
 * board by the single-board and multi-board settings, trims the combined total starting from the
 * end of the list, and writes a limit only when it is above the one already recorded for that
 * board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalbeTro;
using VelvoVex;

namespace TelbeLia
{
    [Serializable]
    public class PCPMaxSimultaneousManager
    {
        private GARDENIADispenser _Parent;

        public PCPMaxSimultaneousManager(GARDENIADispenser pParent)
        {
            this._Parent = pParent;
        }

        public GARDENIADispenser Parent
        {
            get { return this._Parent; }
            set { this._Parent = value; }
        }

        public void Reset()
        {
            try
            {
                this._Parent.Settings.WriteMaxSimultaneous();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Call this before dispensing starts. The -1 limit makes the first Refresh send every
        /// positive limit it computes.
        /// </summary>
        public void PrepareBeforeToStart(List<GARDENIAWriteVolumetricDispenseDataArgs> pActualVolumetricDispensing)
        {
            try
            {
                for (int i = 0; i < pActualVolumetricDispensing.Count; i++)
                {
                    if (pActualVolumetricDispensing[i] != null)
                    {
                        pActualVolumetricDispensing[i].CurrentMaxSimultaneous = -1;
                        pActualVolumetricDispensing[i].CurrentComp = 0;
                        pActualVolumetricDispensing[i].PumpRunningCount = 0;
                    }
                }
                Refresh(pActualVolumetricDispensing);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Refresh(List<GARDENIAWriteVolumetricDispenseDataArgs> pActualVolumetricDispensing)
        {
            try
            {
                //aggiornamento max simultaneous
                if (this._Parent != null)
                {
                    int mBoards = 0;
                    // The per-board cap is lowered to the multi-board cap, so one board can never
                    // exceed the combined limit.
                    int mMaxSimultaneous = this._Parent.Settings.MaxSimultaneous;
                    int mMaxMultiBoard = this._Parent.Settings.MaxMultiBoardSimultaneousCircuits;

                    if (mMaxSimultaneous > mMaxMultiBoard)
                        mMaxSimultaneous = mMaxMultiBoard;

                    List<int> mPump = new List<int>();
                    int mTotalCmdPump = 0;
                    for (int i = 0; i < pActualVolumetricDispensing.Count; i++)
                    {
                        // Only entries that still have components left count as active boards. All
                        // other entries start at zero.
                        if (pActualVolumetricDispensing[i] != null && pActualVolumetricDispensing[i].CurrentComp < pActualVolumetricDispensing[i].NumberOfComponents)
                        {
                            int mPumpLocal = Math.Min(pActualVolumetricDispensing[i].ToDispenseCount, mMaxSimultaneous);
                            mPump.Add(mPumpLocal);
                            mTotalCmdPump += mPumpLocal;
                            mBoards++;
                        }
                        else mPump.Add(0);
                    }

                    if (mBoards > 0)
                    {
                        // Each pass lowers every non-null entry by one, starting from the last,
                        // until the total fits. Example: a multi-board cap of 4 and a per-board
                        // cap of 3, with two active entries whose ToDispenseCount is 5 and 2,
                        // gives [3,2] and a total of 5. The first pass lowers the last entry to 1,
                        // leaving a total of 4.
                        while (mTotalCmdPump > mMaxMultiBoard)
                        {
                            int mPrecTotal = mTotalCmdPump;
                            for (int i = pActualVolumetricDispensing.Count - 1; i >= 0 && mTotalCmdPump > mMaxMultiBoard; i--)
                            {
                                if (pActualVolumetricDispensing[i] != null)
                                {
                                    mPump[i]--;
                                    mTotalCmdPump--;

                                    // An entry that reaches zero or below is set to 1 and the
                                    // total is restored, so no non-null entry ends below one.
                                    if (mPump[i] <= 0)
                                    {
                                        mPump[i] = 1;
                                        mTotalCmdPump++;
                                    }
                                }
                            }

                            // If a pass lowers nothing, the total is still reduced, so the loop
                            // always ends.
                            if (mPrecTotal == mTotalCmdPump)
                                mTotalCmdPump--;
                        }
                    }
                    else
                    {
                        // When no board is active, every entry gets the per-board cap.
                        for (int i = 0; i < pActualVolumetricDispensing.Count; i++)
                            mPump[i] = mMaxSimultaneous;
                    }

                    for (int i = 0; i < pActualVolumetricDispensing.Count; i++)
                    {
                        // Limits are only ever sent upward. A smaller computed value leaves the
                        // board's recorded limit unchanged.
                        if (pActualVolumetricDispensing[i] != null && mPump[i] > 0 && pActualVolumetricDispensing[i].CurrentMaxSimultaneous < mPump[i])
                        {
                            GARDENIAWriteMaxSimultaneousArgs mArgs = new GARDENIAWriteMaxSimultaneousArgs();

                            mArgs.BoardIndex = pActualVolumetricDispensing[i].BoardIndex;
                            mArgs.MaxSimultaneous = mPump[i];

                            // The limit is recorded only on an OK reply, so a failed write is sent
                            // again on the next Refresh.
                            if (this._Parent.BoardCmdDrv.WriteMaxSimultaneous(mArgs).eResult == E_MessageResult.OK)
                                pActualVolumetricDispensing[i].CurrentMaxSimultaneous = mPump[i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

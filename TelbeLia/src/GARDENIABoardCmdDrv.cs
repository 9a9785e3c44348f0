/*
 * Wraps a TelrevexGardeniaDrvList of board drivers in one command class, where each read or write
 * hands back a result object instead of throwing. A read builds area arguments from a fresh result
 * object. It then reads either the whole list or one indexed board, and that same result object
 * parses the reply. A write builds area arguments from the caller's args and sends them either to
 * every board or to one list position. When the _DemoMode flag is set, the command methods that
 * check it return Ok without touching hardware. OpenConnection must run first so the list holds
 * one driver per port, and FindRightBoardIndexOrder can then reorder it.
 */
using System;
using VelvoVex ;
using System.Collections.Generic ;

using SelbeBex;
using LorleTor; 
namespace TelbeLia
{
    /// <summary>
    /// The connection methods and properties are virtual, and InitializeClass is a protected
    /// virtual hook, so a subclass can change how the list is set up and opened. The command
    /// methods are not virtual and always go through _SPDrv.
    /// </summary>
    public class GARDENIABoardCmdDrv
    {

        #region Private Varaibles
        /// <summary>
        /// Set by OpenConnection or the DemoMode setter. When true, each command that checks it
        /// returns Ok with InDemoMode set and sends nothing, so any other fields of the result keep
        /// the values its constructor gave them.
        /// </summary>
        private bool _DemoMode ;
        /// <summary>
        /// This flag is only stored and reported. OpenConnection and CloseConnection update it, but
        /// no read or write method here consults it before calling the driver list.
        /// </summary>
        private bool _IsConnected ;
      
        #endregion
        // This drver whuile inter face with GARDENIA Drv should din't know in Origniration it's connected to Eetensio or GARDENIA dev
        private TelrevexGardeniaDrvList _SPDrv = new TelrevexGardeniaDrvList(); // GARDENIA ModBus , or TELREVEX MPUSB 

       
        #region Construction
        /// <summary>
        /// By the time InitializeClass runs, the _SPDrv field initializer has already run, so an
        /// override of that hook can use the list object.
        /// </summary>
        public GARDENIABoardCmdDrv()
        {
            InitializeClass();
            
        }
        #endregion
      
        #region Public functions
        /// <summary>
        ///  الحصول على حالة اللوحة
        /// </summary>
        /// <returns>المعلومات </returns>
        public GARDENIAGetStatusResult GetStatus()
        {
            GARDENIAGetStatusResult aResult = new GARDENIAGetStatusResult();

            // InDemoMode is set before the try, so even a failed or thrown call reports which mode
            // produced it.
            aResult.InDemoMode = _DemoMode  ;

            
                try
                {
                    if (_DemoMode)
                    {
                        aResult.eResult = E_MessageResult.Ok;
                        // The demo status word is a fixed constant. Flag queries through
                        // GetStatusWordFlag in demo mode therefore read the bits of this value,
                        // not anything from a board.
                        aResult.StatusWord = 0x1483C;


                    }
                    else
                    {
                        // The read arguments are constructed from the result object, and that same
                        // object parses the reply below.
                        TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                        // This is the list-level ReadArea, which returns a result list. The
                        // per-board reads further down index _SPDrv and get a single result
                        // instead.
                        TelrevexGardeniaReadAreaResultList dataArray = _SPDrv.ReadArea(Args);


                        // A false return from the parse marks the call OtherFailed. A true return
                        // leaves eResult as the parse set it.
                        if (!aResult.FromTelrevexGardeniaReadAreaResultList(dataArray))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception from argument construction, the driver list or the parse ends
                    // here. It is stored in RunTimeException, so GetStatus does not throw to its
                    // caller.
                    aResult.eResult = E_MessageResult.OtherFailed;
                    aResult.RunTimeException = ex;
                }

                return aResult;

        }

        /// <summary>
        /// Get device Soft and Hard Version and its type and its serial number
        /// </summary>
        /// <returns>The result</returns>
        public GARDENIAGetVersionResult GetVersion()
        {
            // GetVersion reads the version area across the list, then may call GetStatus to refine
            // the board type. A version read therefore can cost a second list-wide read.
            GARDENIAGetVersionResult aResult = new GARDENIAGetVersionResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    // In demo mode, neither the version read nor the board-type refinement
                    // happens, so BoardType keeps the result's default.
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResultList dataArray = _SPDrv.ReadArea(Args);


                    // When the parse fails, the refinement branch below is skipped and the board
                    // type is left as parsed.
                    if (!aResult.FromTelrevexGardeniaReadAreaResultList(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                    else if (aResult.BoardType == E_TelrevexGardeniaBoardType.SMSW03)
                    {
                        // Only a board parsed as SMSW03 triggers this status read, and GetStatus
                        // reads the whole list. The type becomes SMSW01_2 when the status is Ok
                        // and all six cup sensor, motion and timeout flags are clear. Example:
                        // status Ok with only CupOpenedSensor set stays SMSW03, and status Ok with
                        // all six clear becomes SMSW01_2. A failed status read also stays SMSW03.
                        GARDENIAGetStatusResult StatusResult = GetStatus();

                        if (StatusResult.eResult == E_MessageResult.Ok &&
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupClosedSensor) &&
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupClosing) &&
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupOpenedSensor) &&
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupOpening) &&                           
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutClosingCupAlarm) &&
                            !StatusResult.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutOpeningCupAlarm)
                            )
                        {
                            // The top-level type changes first. When child entries exist, each one
                            // in Boards is overwritten too, so the per-board types agree with the
                            // top-level value afterwards.
                            aResult.BoardType = E_TelrevexGardeniaBoardType.SMSW01_2;
                            if (aResult.HasChilds)
                            {
                                for (int iGARDENIA = 0; iGARDENIA < aResult.Boards.Count; iGARDENIA++)
                                {
                                    aResult.Boards[iGARDENIA].BoardType = E_TelrevexGardeniaBoardType.SMSW01_2;
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get the staus of each pump in a 7 bits it will tell which enables and which disables
        /// </summary>
        /// <returns>the results</returns>
        public GARDENIAGetPumpsStatusWordResult GetPumpsStatusWord()
        {
            // This uses the same list-level read, parse and failure handling as GetStatus. Only
            // the result type, which supplies both the request and the parsing, differs.
            GARDENIAGetPumpsStatusWordResult aResult = new GARDENIAGetPumpsStatusWordResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    // In demo mode only eResult and InDemoMode are set, and the status word keeps
                    // the result's default value.
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResultList dataArray = _SPDrv.ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResultList(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get the staus of each Level in a 7 bits it will tell which enables and which disables
        /// </summary>
        /// <returns>the results</returns>
        public GARDENIAGetLevelsStatusWordResult GetLevelsStatusWord()
        {
            // This follows the GetPumpsStatusWord flow, with the levels result type supplying the
            // read arguments and parsing the reply list.
            GARDENIAGetLevelsStatusWordResult aResult = new GARDENIAGetLevelsStatusWordResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResultList dataArray = _SPDrv.ReadArea(Args);


                    // A false parse becomes OtherFailed. It is not retried and no other board is
                    // asked separately.
                    if (!aResult.FromTelrevexGardeniaReadAreaResultList(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }


        /// <summary>
        ///  الحصول على ترتيب اللوحة
        /// </summary>
        /// <param name="pBoardIndex">المؤشر</param>
        /// <returns>رقم ترتيب اللوحة</returns>
        public GARDENIAGetBoardIndexResult GetBoardIndex(int pBoardIndex)
        {
            // GetBoardIndex is the first per-board read. The reads that follow repeat its shape:
            // they index _SPDrv by list position, read one area and parse one result.
            GARDENIAGetBoardIndexResult aResult = new GARDENIAGetBoardIndexResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    // In demo mode BoardIndex keeps the result's default, which
                    // FindRightBoardIndexOrder then treats as the reported index.
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    // pBoardIndex is a list position, not the index the board reports, and the two
                    // can differ until FindRightBoardIndexOrder has run. A negative or too-large
                    // value goes to the indexer unchecked, and anything it throws ends in the
                    // catch as OtherFailed.
                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    // This uses the single-result parse, as every per-board read below does.
                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get Free Running Counter
        /// </summary>
        /// <param name="pBoardIndex">board Index</param>
        /// <returns>the result</returns>
        public GARDENIAGetFreeRunningCounterResult GetFreeRunningCounter(int pBoardIndex)
        {
            // This reads the counter that WriteFreeRunningCounter and ResetFreeRunningCounter
            // write, with the same per-board read, parse and failure handling as GetBoardIndex.
            GARDENIAGetFreeRunningCounterResult aResult = new GARDENIAGetFreeRunningCounterResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// الحصول على المدة التي نفذت خلال عملية الصرف ( مدة فعالية التدفق ) 
        /// </summary>
        /// <param name="pBoardIndex">المؤشر</param>
        /// <returns>مدة فعالية التدفق </returns>
        public GARDENIAGetActualDispensingCompResult GetActualDispensingComp(int pBoardIndex)
        {
            // This is a per-board read in the GetBoardIndex pattern. If position 0 must be the
            // board that reports index 0, call FindRightBoardIndexOrder first.
            GARDENIAGetActualDispensingCompResult aResult = new GARDENIAGetActualDispensingCompResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    // Only the driver at pBoardIndex is read; the other boards in the list are not
                    // touched.
                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// الحصول على نبض الخطوات اليت تنفذ للالية
        /// </summary>
        /// <param name="pBoardIndex">المؤشر</param>
        /// <returns>عدد الخطوات </returns>
        public GARDENIAGetActualDispensingPumpStepsResult GetActualDispensingPumpSteps(int pBoardIndex)
        {
            // This is a per-board read. The result object defines both the requested area and how
            // the reply is parsed, so changing what is read means changing that result type.
            GARDENIAGetActualDispensingPumpStepsResult aResult = new GARDENIAGetActualDispensingPumpStepsResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    // On a false parse, eResult becomes OtherFailed and the partly filled result
                    // is still returned.
                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// الرقم الكلي للنبضئت ألي قامت دورة المضخة الآتية بدورانها
        /// </summary>
        /// <param name="pBoardIndex">المؤشر</param>
        /// <returns>عٌدد الخطوات </returns>
        public GARDENIAGetPumpStepsResult GetPumpSteps(int pBoardIndex)
        {
            // This is a per-board read with the same request, parse and catch steps as
            // GetActualDispensingPumpSteps, using the pump steps result type.
            GARDENIAGetPumpStepsResult aResult = new GARDENIAGetPumpStepsResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }


        /// <summary>
        /// Get Free Byte of Board 0
        /// </summary>
        /// <returns></returns>
        public PCPGetFreeBytesResult GetFreeBytes()
        {
            // This overload is fixed to list position 0. That is the board reporting index 0 only
            // after FindRightBoardIndexOrder has succeeded.
            return GetFreeBytes(0);
        }

        /// <summary>
        /// Get Free Bytes of Board
        /// </summary>
        /// <param name="pBoardIndex">Board Index</param>
        /// <returns></returns>
        public PCPGetFreeBytesResult GetFreeBytes(int pBoardIndex)
        {
            // This is a per-board read. The matching write is WriteFreeBytes, which goes through
            // WriteJustTelrevexArea and may broadcast, while this read always targets one
            // position.
            PCPGetFreeBytesResult aResult = new PCPGetFreeBytesResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get Gravimetric report
        /// </summary>
        /// <param name="pBoardIndex">Board Index</param>
        /// <returns>the result</returns>
        public PCPGetGravimetricReportResult GetGravimetricReport(int pBoardIndex)
        {
            // This is a per-board read in the usual pattern. The gravimetric writers further down
            // send their data through WriteJustTelrevexArea instead of a dedicated write path.
            PCPGetGravimetricReportResult aResult = new PCPGetGravimetricReportResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get external Output data on
        /// </summary>
        /// <param name="pBoardIndex">Board Index</param>
        /// <returns>the result</returns>
        public PCPGetExtOutputOnMaskResult GetExtOutputOnMask(int pBoardIndex)
        {
            // This is a per-board read of the external output mask, with failures reported through
            // eResult and RunTimeException rather than thrown.
            PCPGetExtOutputOnMaskResult aResult = new PCPGetExtOutputOnMaskResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get tempurature
        /// </summary>
        /// <param name="pBoardIndex">Board Index</param>
        /// <returns>tempurature</returns>
        public PCPGetCurrentTemperatureResult GetCurrentTemperature(int pBoardIndex)
        {
            // This is a per-board read. Its reading can be passed to ResetTemperatureReport, which
            // sends one value for both report arguments.
            PCPGetCurrentTemperatureResult aResult = new PCPGetCurrentTemperatureResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get the report of maximum and minimum tempurature
        /// </summary>
        /// <param name="pBoardIndex">Board Index</param>
        /// <returns>Report</returns>
        public PCPGetTemperatureReportResult GetTemperatureReport(int pBoardIndex)
        {
            // This is a per-board read of the report that WriteTemperatureReport and
            // ResetTemperatureReport write.
            PCPGetTemperatureReportResult aResult = new PCPGetTemperatureReportResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[pBoardIndex].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Get Vrtical Elvator Position on board 0
        /// </summary>
        /// <returns>Elevator psotion in number of steps</returns>
        public PCPGetCurrentElevatorPositionResult GetCurrentElevatorPosition()
        {
            // This read has no board parameter and always goes to list position 0. If the indexer
            // throws on an empty list, the catch turns that into OtherFailed.
            PCPGetCurrentElevatorPositionResult aResult = new PCPGetCurrentElevatorPositionResult();

            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaReadAreaArgs Args = new TelrevexGardeniaReadAreaArgs(aResult);

                    TelrevexGardeniaReadAreaResult dataArray = _SPDrv[0].ReadArea(Args);


                    if (!aResult.FromTelrevexGardeniaReadAreaResult(dataArray))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Write Word Control Word
        /// </summary>
        /// <param name="pAgitationControlWord">the Words for write on board memory when start and finish dispensing.</param>
        /// <returns></returns>
        public GARDENIACmdResult WriteAgitationControlWord(GARDENIAWriteAgitationControlWordArgs pAgitationControlWord)
        {
            // This is the common write shape: the demo short-circuit first, then a broadcast or
            // single-board send chosen by the sign of BoardIndex, with every exception folded into
            // the result.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // A negative BoardIndex broadcasts. The list-level WriteArea takes only the
                    // args and returns a result list, which FromSendMessageResultList folds into
                    // this one result. Zero or above targets one list position through
                    // WriteArea(index, args), with no range check in this method.
                    if (pAgitationControlWord.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pAgitationControlWord);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pAgitationControlWord);

                        // The index is passed to the list's WriteArea and is not used to pick a
                        // driver here, so the list decides how an out-of-range index is handled.
                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pAgitationControlWord.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// Write seings control word
        /// </summary>
        /// <param name="pSettingsControlWord">pSettingsControlWord</param>
        /// <returns>result</returns>
        public GARDENIACmdResult WriteSettingsControlWord(GARDENIAWriteSettingsControlWordArgs pSettingsControlWord)
        {
            // This uses the same shape as WriteAgitationControlWord, with settings control word
            // args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // The rule is negative means every board. Example: BoardIndex -1 sends to the
                    // whole list, and BoardIndex 2 sends only to list position 2.
                    if (pSettingsControlWord.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pSettingsControlWord);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pSettingsControlWord);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pSettingsControlWord.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }



        /// <summary>
        /// write the word of 16 M/Sec Agitation Time
        /// </summary>
        /// <param name="pAgitationTime">Msec Agitation Time value.</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteAgitationTime(GARDENIAWriteAgitationTimeArgs pAgitationTime)
        {
            // Unlike the other broadcast writers, this one loops over the boards itself rather
            // than calling the list-level WriteArea without an index.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    if (pAgitationTime.BoardIndex < 0)
                    {
                        // This collects one reply per board so a single FromSendMessageResultList
                        // call can decide the outcome. A failure does not stop the loop, so every
                        // board is still written.
                        SendMessageResultList gGardeniaRes = new SendMessageResultList();
                        for (int iNumber = 0; iNumber < _SPDrv.Count; iNumber++)
                        {
                            // Each pass overwrites the caller's pAgitationTime.BoardIndex and
                            // builds new area args from it. Example: with three boards and
                            // BoardIndex -1, writes go to positions 0, 1 and 2, and the caller's
                            // object ends with BoardIndex 2. Reusing that object afterwards
                            // targets only that board.
                            pAgitationTime.BoardIndex = iNumber;
                            TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pAgitationTime);

                            gGardeniaRes.Add(_SPDrv.WriteArea(pAgitationTime.BoardIndex, gArgs));

                        }

                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pAgitationTime);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pAgitationTime.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }


        /// <summary>
        /// Write Word Control of Manual Pump Control Word
        /// </summary>
        /// <param name="pManualPumpControlWord"></param>
        /// <returns>the result </returns>
        public GARDENIACmdResult WriteManualPumpControlWord(GARDENIAWriteManualPumpControlWordArgs pManualPumpControlWord)
        {
            // This write has no broadcast branch. BoardIndex goes as given, even when negative, to
            // the indexed WriteArea.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pManualPumpControlWord);

                    // A single reply is expected here, so the single-result conversion is used.
                    SendMessageResult gardeniaResult = _SPDrv.WriteArea(pManualPumpControlWord.BoardIndex,Args);

                    if (!aResult.FromSendMessageResult(gardeniaResult))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// write is the maximum speed that reference to conversion table will enable forward and backward pump
        /// </summary>
        /// <param name="pManualPumpSpeed">the speed</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteManualPumpSpeed(GARDENIAWriteManualPumpSpeedArgs pManualPumpSpeed)
        {
            // This uses the broadcast-or-single shape of WriteAgitationControlWord, with the
            // manual pump speed args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // Negative means every board through the list-level WriteArea, and any other
                    // value means one list position.
                    if (pManualPumpSpeed.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pManualPumpSpeed);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pManualPumpSpeed);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pManualPumpSpeed.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// write GARDENIA word byte of Acceleration Ramp Start Speed
        /// </summary>
        /// <param name="pAccelerationRampStartStopSpeed">the speed</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteGARDENIAAccelerationRampStartStopSpeed(GARDENIAWriteAccelerationRampStartStopSpeedArgs pAccelerationRampStartStopSpeed)
        {
            // This uses the broadcast-or-single write shape, carrying the GARDENIA acceleration
            // ramp args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // For a broadcast, one FromSendMessageResultList call judges all replies
                    // together. The result gives no per-board outcome beyond what that conversion
                    // keeps.
                    if (pAccelerationRampStartStopSpeed.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pAccelerationRampStartStopSpeed);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pAccelerationRampStartStopSpeed);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pAccelerationRampStartStopSpeed.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// write GARDENIA word byte of Deceleration Ramp Default Boost Time
        /// </summary>
        /// <param name="pDecelerationRampDefaultBoostTime">the time</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteGARDENIADecelerationRampDefaultBoostTime(GARDENIAWriteDecelerationRampDefaultBoostTimeArgs pDecelerationRampDefaultBoostTime)
        {
            // This uses the broadcast-or-single write shape, carrying the GARDENIA deceleration
            // ramp args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // Negative BoardIndex sends to all boards, and zero or above sends to that
                    // list position only.
                    if (pDecelerationRampDefaultBoostTime.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pDecelerationRampDefaultBoostTime);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pDecelerationRampDefaultBoostTime);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pDecelerationRampDefaultBoostTime.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// write TELREVEX word byte of Ramps Start Stop Speed
        /// </summary>
        /// <param name="pRampsStartStopSpeed">the speed</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteTELREVEXRampsStartStopSpeed(TELREVEXWriteRampsStartStopSpeedArgs pRampsStartStopSpeed)
        {
            // This uses the same write path as the GARDENIA ramp writers, with TELREVEX ramp args.
            // The args type, not this method, decides what is written.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // Broadcast and single-board sends are chosen exactly as in the other control
                    // writers.
                    if (pRampsStartStopSpeed.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pRampsStartStopSpeed);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pRampsStartStopSpeed);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pRampsStartStopSpeed.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// write TELREVEX word byte of Default Boost Time
        /// </summary>
        /// <param name="pDefaultBoostTime">the time</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteTELREVEXDefaultBoostTime(TELREVEXWriteDefaultBoostTimeArgs pDefaultBoostTime)
        {
            // This uses the broadcast-or-single write shape, with the TELREVEX default boost time
            // args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // A negative index uses the list-level WriteArea, and zero or above uses the
                    // indexed one.
                    if (pDefaultBoostTime.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pDefaultBoostTime);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pDefaultBoostTime);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pDefaultBoostTime.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// This is a single-board write only, like WriteManualPumpControlWord. There is no
        /// negative-index broadcast, so starting several boards takes one call per BoardIndex.
        /// </summary>
        public GARDENIACmdResult WriteStartDispensing(GARDENIAWriteStartDispensingArgs pStartDispensing)
        {
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;


            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;


                }
                else
                {
                    TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pStartDispensing);

                    // BoardIndex reaches the indexed WriteArea unchecked.
                    SendMessageResult gardeniaResult = _SPDrv.WriteArea(pStartDispensing.BoardIndex, Args);

                    if (!aResult.FromSendMessageResult(gardeniaResult))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }


        /// <summary>
        /// Write word Time OUt
        /// </summary>
        /// <param name="pTimeOut"></param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WriteTimeOut(GARDENIAWriteTimeOutArgs pTimeOut)
        {
            // This uses the broadcast-or-single write shape, with the timeout args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // Negative means the list-level WriteArea and every board, and zero or above
                    // means one list position.
                    if (pTimeOut.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pTimeOut);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pTimeOut);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pTimeOut.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// Write MAXimum Simultaneous
        /// </summary>
        /// <param name="pMaxSimultaneous"></param>
        /// <returns></returns>
        public GARDENIACmdResult WriteMaxSimultaneous(GARDENIAWriteMaxSimultaneousArgs pMaxSimultaneous)
        {
            // This uses the broadcast-or-single write shape, with the maximum simultaneous args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // The sign of BoardIndex picks broadcast or single board, as in the other
                    // control writers.
                    if (pMaxSimultaneous.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pMaxSimultaneous);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pMaxSimultaneous);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pMaxSimultaneous.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }



        /// <summary>
        /// This writes default-constructed counter args, so the target and value are whatever that
        /// constructor gives. Because the call goes through WriteFreeRunningCounter, a successful
        /// write is also saved.
        /// </summary>
        public GARDENIACmdResult ResetFreeRunningCounter()
        {
            GARDENIACmdResult aResult = new GARDENIACmdResult();

            try
            {
                aResult = WriteFreeRunningCounter(new GARDENIAWriteFreeRunningCounterArgs());

            }
            catch (Exception ex)
            {
                // WriteFreeRunningCounter catches its own exceptions, so this catch mainly sees
                // ones from the args constructor. Here aResult is the fresh result, whose
                // InDemoMode is not set.
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;

        }
        /// <summary>
        /// This writes the counter to one board or, with a negative BoardIndex, to all of them,
        /// then persists it through SaveDataOnEEProm. It is the only writer here that follows up
        /// with a save.
        /// </summary>
        public GARDENIACmdResult WriteFreeRunningCounter(GARDENIAWriteFreeRunningCounterArgs pFreeRunningCounter)
        {
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    if (pFreeRunningCounter.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pFreeRunningCounter);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pFreeRunningCounter);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pFreeRunningCounter.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }

                }

                // The save runs whenever the write step ended Ok, including in demo mode, because
                // SaveDataOnEEProm does not consult _DemoMode. The returned object is then the
                // save result, so a save failure is what the caller sees, and that object's
                // InDemoMode is not set here.
                if (aResult.eResult == E_MessageResult.Ok)
                {
                    aResult = SaveDataOnEEProm();
                }
            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }
        /// <summary>
        /// This is a broadcast-or-single write like the control-word writers, with no save
        /// afterwards, unlike WriteFreeRunningCounter.
        /// </summary>
        public GARDENIACmdResult WriteElevatorCanSensorDelay(GARDENIAWriteElevatorCanSensorDelayArgs pElevatorCanSensorDelay)
        {
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // A negative index writes the delay to every board, and zero or above writes
                    // it to one list position.
                    if (pElevatorCanSensorDelay.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pElevatorCanSensorDelay);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pElevatorCanSensorDelay);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pElevatorCanSensorDelay.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// Write 32 DWORDS Pumps Boost Time
        /// </summary>
        /// <param name="pPumpsBoostTime">the time</param>
        /// <returns>the results</returns>
        public GARDENIACmdResult WritePumpsBoostTime(GARDENIAWritePumpsBoostTimeArgs pPumpsBoostTime)
        {
            // This is a single-board write only. The args go straight to the indexed WriteArea
            // even when BoardIndex is negative.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pPumpsBoostTime);

                    SendMessageResult gardeniaResult = _SPDrv.WriteArea(pPumpsBoostTime.BoardIndex, Args);

                    if (!aResult.FromSendMessageResult(gardeniaResult))
                    {
                        aResult.eResult = E_MessageResult.OtherFailed;
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }



        /// <summary>
        /// Write Word Auto Unlock Pump Mask 
        /// </summary>
        /// <param name="pAutoUnlockPumpMask">the Words for write on GARDENIA memory when start and finish dispensing.</param>
        /// <returns></returns>
        public GARDENIACmdResult WriteGARDENIAAutoUnlockPumpMask(GARDENIAWriteAutoUnlockPumpMaskArgs pAutoUnlockPumpMask)
        {
            // This uses the broadcast-or-single write shape, with the auto unlock mask args.
            // ResetUnlockPumpMask calls it with default args.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // With a negative index, every board gets the same mask through the list-level
                    // WriteArea.
                    if (pAutoUnlockPumpMask.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pAutoUnlockPumpMask);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pAutoUnlockPumpMask);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pAutoUnlockPumpMask.BoardIndex, Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// Reset Unlock Pump Mask on all boards putting zero in inside
        /// </summary>
        /// <returns></returns>
        public GARDENIACmdResult ResetUnlockPumpMask()
        {
            GARDENIACmdResult aResult = new GARDENIACmdResult();

            try
            {
                // Default-constructed args decide both the mask value and the target. A default
                // BoardIndex below zero would broadcast, and zero or above would go to a single
                // board.
                aResult = WriteGARDENIAAutoUnlockPumpMask(new GARDENIAWriteAutoUnlockPumpMaskArgs());

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;

        }
        /// <summary>
        /// Save all on eepom and flash memory
        /// </summary>
        /// <returns>the result</returns>
        public GARDENIACmdResult SaveDataOnEEProm()
        {
            // This always addresses the whole list and has no demo branch, so it reaches the
            // driver list even in demo mode. InDemoMode is left unset on its result.
            GARDENIACmdResult aResult = new GARDENIACmdResult();


            try
            {

                SendMessageResultList gGardeniaRes = _SPDrv.SaveOnEEProm();
                // A false conversion from the combined reply list marks the save OtherFailed.
                if (!aResult.FromSendMessageResultList(gGardeniaRes))
                {
                    aResult.eResult = E_MessageResult.OtherFailed;
                }
            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }
        /// <summary>
        /// Write Volumetric Dispense Data
        /// </summary>
        /// <param name="pVolumetricDispenseData">the data</param>
        /// <returns></returns>
        public GARDENIACmdResult WriteVolumetricDispenseData(GARDENIAWriteVolumetricDispenseDataArgs pVolumetricDispenseData)
        {
            // The dispense data goes in several blocks. Their layout depends on how the target
            // board is connected, which is why this writer does not use the single WriteArea call
            // the others make.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;

            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {
                    // The index is checked against the list before any send. A negative BoardIndex
                    // is not treated as a broadcast here; it fails like any other out-of-range
                    // value.
                    if (pVolumetricDispenseData.BoardIndex >= 0  && pVolumetricDispenseData.BoardIndex < _SPDrv.Count)
                    {

                        // eResult starts at Ok so the block loops can run. Each loop stops as soon
                        // as a block fails, leaving earlier blocks already written. If the
                        // communication type is neither ModBus nor MPUSB, no block is sent and the
                        // result stays Ok.
                        aResult.eResult = E_MessageResult.Ok;
                        // The type comes from the target board's driver, which OpenConnection set
                        // for the whole list from the first port number.
                        E_TelrevexGardeniaCommunicationType iCommType = _SPDrv[pVolumetricDispenseData.BoardIndex].CommunicationType;

                        if (iCommType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus)
                        {
                            // Example: with three memory areas, if the second write fails, the
                            // third is not attempted and the result is OtherFailed, but the first
                            // area remains on the board.
                            for (int iIndex = 0; iIndex < GARDENIAWriteVolumetricDispenseDataArgs.GARDENIAMemoryWordAreasCount && aResult.eResult == E_MessageResult.Ok; iIndex++)
                            {
                                // Each pass sends one address and word block taken from the args.
                                // iIndex runs from 0 to GARDENIAMemoryWordAreasCount minus 1.
                                TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pVolumetricDispenseData.GetGARDENIAAddress(iIndex), pVolumetricDispenseData.ToGARDENIAMemoryWordList(iIndex));

                                SendMessageResult gardeniaResult = _SPDrv.WriteArea(pVolumetricDispenseData.BoardIndex, Args);

                                if (!aResult.FromSendMessageResult(gardeniaResult))
                                {
                                    aResult.eResult = E_MessageResult.OtherFailed;
                                }
                            }
                        }
                        else if (iCommType == E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB)
                        {
                            // This follows the same stop-on-first-failure rule as the ModBus loop,
                            // over a separate count of prebuilt MPUSB areas.
                            for (int iIndex = 0; iIndex < GARDENIAWriteVolumetricDispenseDataArgs.TELREVEXWriteAreaCount && aResult.eResult == E_MessageResult.Ok; iIndex++)
                            {
                                // Each pass sends one prebuilt MPUSB write area. iIndex runs from
                                // 0 to TELREVEXWriteAreaCount minus 1.
                                TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pVolumetricDispenseData.ToMPUSBWriteAreaArgs(iIndex));

                                SendMessageResult gardeniaResult = _SPDrv.WriteArea(pVolumetricDispenseData.BoardIndex, Args);

                                if (!aResult.FromSendMessageResult(gardeniaResult))
                                {
                                    aResult.eResult = E_MessageResult.OtherFailed ;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The out-of-range case is reported, not thrown, and the exception object
                        // is only stored in RunTimeException. Example: BoardIndex 4 with four
                        // boards fails here without any I/O.
                        aResult.eResult = E_MessageResult.OtherFailed;

                        aResult.RunTimeException = new IndexOutOfRangeException() ;
                    }
                }
            }

            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;

            }
            return aResult;
        }

        /// <summary>
        /// Write Just One Telrevex Write Area
        /// </summary>
        /// <param name="pArea">Telrevex Write Area</param>
        /// <returns>results</returns>
        public GARDENIACmdResult WriteJustTelrevexArea(PCPBaseWriteJustTelrevexArgs pArea)
        {
            // This is the shared write path for every PCP args type below. The args object carries
            // both the target and the data, and a negative BoardIndex selects the list-level
            // broadcast.
            GARDENIACmdResult aResult = new GARDENIACmdResult();
            aResult.InDemoMode = _DemoMode;



            try
            {
                if (_DemoMode)
                {
                    aResult.eResult = E_MessageResult.Ok;
                }
                else
                {

                    // Broadcast and single-board results are converted by
                    // FromSendMessageResultList and FromSendMessageResult respectively.
                    if (pArea.BoardIndex < 0)
                    {
                        TelrevexGardeniaWriteAreaArgs gArgs = new TelrevexGardeniaWriteAreaArgs(pArea);

                        SendMessageResultList gGardeniaRes = _SPDrv.WriteArea(gArgs);
                        if (!aResult.FromSendMessageResultList(gGardeniaRes))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }
                    else
                    {
                        TelrevexGardeniaWriteAreaArgs Args = new TelrevexGardeniaWriteAreaArgs(pArea);

                        SendMessageResult gardeniaResult = _SPDrv.WriteArea(pArea.BoardIndex,Args);

                        if (!aResult.FromSendMessageResult(gardeniaResult))
                        {
                            aResult.eResult = E_MessageResult.OtherFailed;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                aResult.eResult = E_MessageResult.OtherFailed;
                aResult.RunTimeException = ex;
            }
            return aResult;
        }

        /// <summary>
        /// Thin pass-through to WriteJustTelrevexArea, so the broadcast rule follows pArgs.BoardIndex.
        /// The wrappers below behave the same way.
        /// </summary>
        public GARDENIACmdResult WriteFreeBytes(PCPWriteFreeBytesArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                // WriteJustTelrevexArea catches its own exceptions, so a rethrow here passes on
                // only what escapes it. The same holds for the wrappers below.
                throw ex;
            }
        }
        /// <summary>
        /// This passes the external agitation group times through unchanged, so the target follows
        /// the args' BoardIndex.
        /// </summary>
        public GARDENIACmdResult WriteExternalAgitationGroupsTime(PCPWriteExternalAgitationGroupsTimeArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes the pump to external output association through unchanged.
        /// </summary>
        public GARDENIACmdResult WritePumpExternalGroupAssociation(PCPWritePumpExternalOutputAssociationArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes the scale weight through to the shared write path.
        /// </summary>
        public GARDENIACmdResult WriteScaleWeight(PCPWriteScaleWeightArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes gravimetric dispense data through. The enable-cycle writers below start or
        /// stop the cycle separately.
        /// </summary>
        public GARDENIACmdResult WriteGravimetricDispenseData(PCPWriteGravimetricDispenseDataArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes start-dispense args through. SetGravimetricDispenseEnableCycle and
        /// ResetGravimetricDispenseEnableCycle build these args for it.
        /// </summary>
        public GARDENIACmdResult WriteGravimetricDispenseEnableCycle(PCPWriteGravimetricStartDispenseArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This builds start-dispense args for one board with the flag true, and
        /// ResetGravimetricDispenseEnableCycle is the same call with false. A negative pBoardIndex
        /// would reach the broadcast branch of WriteJustTelrevexArea.
        /// </summary>
        public GARDENIACmdResult SetGravimetricDispenseEnableCycle(int pBoardIndex)
        {
            try
            {
                return WriteGravimetricDispenseEnableCycle(new PCPWriteGravimetricStartDispenseArgs(pBoardIndex, true));
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult ResetGravimetricDispenseEnableCycle(int pBoardIndex)
        {
            try
            {
                return WriteGravimetricDispenseEnableCycle(new PCPWriteGravimetricStartDispenseArgs(pBoardIndex, false));
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes suck-back data through to the shared write path.
        /// </summary>
        public GARDENIACmdResult WriteGravimetricSuckBackData(PCPWriteGravimetricSuckBackDataArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes the external outputs control word through unchanged.
        /// </summary>
        public GARDENIACmdResult WriteExtOutputsControlWord(PCPWriteExtOutputsControlWordArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This passes the manual external output args through unchanged.
        /// </summary>
        public GARDENIACmdResult WriteManualExtOutput(PCPWriteManualExtOutputArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult WriteExtGroupsMinTimeOff(PCPWriteExtGroupsMinTimeOffArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This overload builds args from the value alone. The target is whatever BoardIndex the
        /// args constructor sets, since none is given here.
        /// </summary>
        public GARDENIACmdResult WriteExtGroupsMinTimeOff(int pMinTimeOff)
        {
            try
            {
                PCPWriteExtGroupsMinTimeOffArgs Args = new PCPWriteExtGroupsMinTimeOffArgs(pMinTimeOff);

                return WriteJustTelrevexArea(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// This passes the temperature thresholds through to the shared write path.
        /// </summary>
        public GARDENIACmdResult WriteTemperatureMaxMinTrheshold(PCPWriteTemperatureMaxMinTrhesholdArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult WriteTemperatureReport(PCPWriteTemperatureReportArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// It passes pCurrentTemperature for both constructor arguments, so 25 becomes (25, 25),
        /// and sends them through WriteTemperatureReport.
        /// </summary>
        public GARDENIACmdResult ResetTemperatureReport(int pCurrentTemperature)
        {
            try
            {
                PCPWriteTemperatureReportArgs Args = new PCPWriteTemperatureReportArgs(pCurrentTemperature, pCurrentTemperature);

                return WriteTemperatureReport(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public GARDENIACmdResult WriteElevatorEncoderTimeOut(PCPWriteElevatorEncoderTimeOutArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Only TimeOutMSec is set on default-constructed args. BoardIndex keeps its default, which
        /// picks broadcast or single-board in WriteJustTelrevexArea.
        /// </summary>
        public GARDENIACmdResult WriteElevatorEncoderTimeOut(int pTimeOutMSec)
        {
            try
            {
                PCPWriteElevatorEncoderTimeOutArgs Args = new PCPWriteElevatorEncoderTimeOutArgs();

                Args.TimeOutMSec = pTimeOutMSec;

                return WriteJustTelrevexArea(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult WriteElevatorGoToPositionValue(PCPWriteElevatorGoToPositionValueArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Only Steps is set, so the target board again comes from the args' default BoardIndex.
        /// </summary>
        public GARDENIACmdResult WriteElevatorGoToPositionValue(int pSteps)
        {
            try
            {
                PCPWriteElevatorGoToPositionValueArgs Args = new PCPWriteElevatorGoToPositionValueArgs();

                Args.Steps = pSteps;

                return WriteJustTelrevexArea(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult WriteElevatorMaxHeightSteps(PCPWriteElevatorMaxHeightStepsArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// As with the other int overloads, this fills one property on default args and leaves
        /// targeting to their default BoardIndex.
        /// </summary>
        public GARDENIACmdResult WriteElevatorMaxHeightSteps(int pSteps)
        {
            try
            {
                PCPWriteElevatorMaxHeightStepsArgs Args = new PCPWriteElevatorMaxHeightStepsArgs();

                Args.Steps = pSteps;

                return WriteJustTelrevexArea(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        public GARDENIACmdResult WriteElevatorStepsDelayOnCanSensor(PCPWriteElevatorStepsDelayOnCanSensorArgs pArgs)
        {
            try
            {
                return WriteJustTelrevexArea(pArgs);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This sets Steps on default args and sends them through WriteJustTelrevexArea.
        /// </summary>
        public GARDENIACmdResult WriteElevatorStepsDelayOnCanSensor(int pSteps)
        {
            try
            {
                PCPWriteElevatorStepsDelayOnCanSensorArgs Args = new PCPWriteElevatorStepsDelayOnCanSensorArgs();

                Args.Steps = pSteps;

                return WriteJustTelrevexArea(Args);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// This is the main connection path. It chooses the communication type, rebuilds the driver
        /// list for the given ports, opens it unless demo mode applies, and closes it again when
        /// the result is false.
        /// </summary>
        public virtual bool OpenConnection(List<int> pPortNumbers, bool pDemoMode)
        {
            try
            {
                bool isConnected = false;

                // A null or empty list skips setup. _DemoMode keeps its old value, isConnected
                // stays false, and the close below runs.
                if (pPortNumbers != null && pPortNumbers.Count > 0)
                {
                    _DemoMode = pDemoMode;
                    int iTotalGardeniaCount = pPortNumbers.Count;
                    //Determine the communication type
                    E_TelrevexGardeniaCommunicationType commType = E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB ;


                    // Only the first port decides the type for every board. Example: [5, 6]
                    // selects ModBus for both, while [0] or [-1] selects MPUSB.
                    if (pPortNumbers[0] > 0 )
                    {
                        commType = E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus;
                    }
                    else
                    {
                        commType = E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB;
                    }
                    
                    // This must run before the port numbers are assigned. It recreates the entries
                    // that the loop below indexes, and the list holds exactly iTotalGardeniaCount
                    // entries.
                    _SPDrv.ReInitialize(commType, iTotalGardeniaCount, false);
                    for (int iGARDENIA = 0; iGARDENIA < iTotalGardeniaCount; iGARDENIA++)
                    {
                        // Ports are assigned by position, so list position i takes pPortNumbers[i]
                        // until FindRightBoardIndexOrder swaps entries.
                        _SPDrv[iGARDENIA].PortNumber = pPortNumbers[iGARDENIA];
                    }
                    // The hardware open is skipped when the first port is 0 or demo mode is on,
                    // and the result then equals the demo flag. Example: [0] with demo off gives
                    // false and closes again, and [3, 4] with demo on gives true without opening.
                    // [-1] with demo off does try the open.
                    if (pPortNumbers[0] != 0 && !_DemoMode)
                    {
                        isConnected = _SPDrv.OpenConnection();
                    }
                    else
                    {
                        isConnected = _DemoMode;
                    }
                }
                if (!isConnected)
                {
                    try
                    {
                        // Any close error is swallowed, so a failed open still returns false
                        // rather than throwing.
                        _SPDrv.CloseConnection();

                    }
                    catch
                    {
                    }
                }
                _IsConnected = isConnected;

                return isConnected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This keeps the current _DemoMode and otherwise runs the full list setup.
        /// </summary>
        public virtual bool OpenConnection(List<int> pSerialPortNNumbers)
        {
            try
            {
                return OpenConnection(pSerialPortNNumbers, _DemoMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This wraps one port in a single-entry list, so the driver list is rebuilt to one entry
        /// and the port's sign picks the type.
        /// </summary>
        public virtual bool OpenConnection(int pSerialPortNNumber)
        {
            try
            {
                return OpenConnection(new List<int>() { pSerialPortNNumber });
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        /// <summary>
        /// This is a single-port form of the main overload that also sets demo mode.
        /// </summary>
        public virtual bool OpenConnection(int pPortNumber, bool pDemoMode)
        {
            try
            {
                return OpenConnection(new List<int>() { pPortNumber }, pDemoMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        /// <summary>
        /// This reopens the existing list with the current mode. There is no ReInitialize, so the
        /// drivers keep the port numbers assigned earlier.
        /// </summary>
        public virtual bool OpenConnection()
        {

            return OpenConnection(_DemoMode);
        }
        /// <summary>
        /// Unlike the list overloads, this neither rebuilds the list nor closes it when the open
        /// fails. In demo mode it reports true without calling the driver.
        /// </summary>
        public virtual bool OpenConnection(bool pDemoMode)
        {
            try
            {
                bool isConnected = false;
                _DemoMode = pDemoMode;
                if (!_DemoMode)
                {
                    isConnected = _SPDrv.OpenConnection();
                }
                else
                    isConnected = true;

                _IsConnected = isConnected;
                return isConnected;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public virtual void CloseConnection()
        {
            try
            {
                _SPDrv.CloseConnection();
                // The flag is cleared only after the close succeeds. If the driver throws,
                // _IsConnected keeps its previous value.
                _IsConnected = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }





        /// <summary>
        /// Get All availble conection on the system
        /// </summary>
        /// <returns>list of Ports numbers</returns>
        public virtual int[] GetAvailablePortNumbers()
        {
            try
            {
                // This is delegated to the list. The numbers can feed OpenConnection(List<int>),
                // where the first one picks the communication type.
                return _SPDrv.GetAvailablePortNumbers();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public virtual int[] GetAvailablePortNumbers(bool pOnlyNotUsed)
        {
            try
            {
                // pOnlyNotUsed is forwarded unchanged, and the filtering is done by the list.
                return _SPDrv.GetAvailablePortNumbers(pOnlyNotUsed);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region Poperities

        /// <summary>
        /// Replacing the list changes the target of every command at once. _DemoMode, _IsConnected
        /// and the old list's connection are left as they were.
        /// </summary>
        public virtual TelrevexGardeniaDrvList SPDrv
        {
            get { return _SPDrv; }
            set { _SPDrv = value; }
        }
      
        /// <summary>
        /// Setting this flips the demo short-circuit in every command immediately, without opening
        /// or closing anything. Several OpenConnection overloads also overwrite it.
        /// </summary>
        public virtual bool DemoMode
        {
            get { return _DemoMode; }
            set { _DemoMode = value; }
        }
        /// <summary>
        /// The setter only changes the stored flag and does not connect or disconnect.
        /// </summary>
        public virtual bool IsConnected
        {
            get { return _IsConnected; }
            set { _IsConnected = value; }
        }


        #endregion
        #region protected & private

        /// <summary>
        /// This is called from the constructor. As a virtual call it runs a subclass override
        /// before that subclass's own constructor body, so an override must not rely on fields set
        /// there.
        /// </summary>
        protected virtual void InitializeClass()
        {
        }
        /// <summary>
        /// Find the index zero from all Conected devices and swap between the first index and the device that has index zero
        /// </summary>
        /// <returns></returns>
        public bool FindRightBoardIndexOrder()
        {
            // The method returns true only when every board answered and exactly one of them
            // reports index 0. In that case it ensures that board sits at list position 0.
            bool bGood = false;
            try
            {
                List<GARDENIAGetBoardIndexResult> BoardIndexesArr = new List<GARDENIAGetBoardIndexResult>();
                bGood = true;
                // This holds the list position of the last board that matched, or -1 while none
                // has.
                int iIndexZeroCount = -1;
                // This counts the matching boards, so duplicates can be rejected after the loop.
                int iIndexZeroSum = 0;
                // The loop stops at the first failed read, which makes the whole call return false
                // without any swap.
                for (int iGardenia = 0; iGardenia < _SPDrv.Count && bGood; iGardenia++)
                {
                    BoardIndexesArr.Add(GetBoardIndex(iGardenia));
                    if (BoardIndexesArr[iGardenia].eResult == E_MessageResult.Ok)
                    {
                        // With a single board in the list, that board matches whatever index it
                        // reports.
                        if (BoardIndexesArr[iGardenia].BoardIndex == 0 || _SPDrv.Count == 1)
                        {
                            iIndexZeroCount = iGardenia;
                            iIndexZeroSum++;
                        }
                    }
                    else
                    {
                        bGood = false;
                    }
                }

                if (bGood)
                {
                    bGood = false;
                    // Exactly one match is required. Example: reported indexes [2, 0, 1] give
                    // position 1 and a count of 1, so entries 0 and 1 are swapped and the list
                    // becomes [0, 2, 1] by reported index. [0, 0, 1] gives a count of 2 and
                    // returns false unchanged. An empty list returns false because the position
                    // stays -1.
                    if (iIndexZeroCount >= 0 && iIndexZeroSum == 1)
                    {
                        if (iIndexZeroCount == 0)
                        {
                            bGood = true;
                        }
                        else
                        {
                            // The swap uses the list indexer setter. Only entry 0 and the matched
                            // position move, and every other entry keeps its place.
                            ITelrevexGardeniaMasterDrv m_SPDrvIndexZero = _SPDrv[0];
                            _SPDrv[0] = _SPDrv[iIndexZeroCount];
                            _SPDrv[iIndexZeroCount] = m_SPDrvIndexZero;
                            bGood = true;
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including one from the indexer, makes the method report false.
                bGood = false;
            }
            return bGood;
        }


        #endregion

    }
}

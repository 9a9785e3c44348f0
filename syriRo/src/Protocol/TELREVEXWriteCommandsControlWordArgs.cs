/*
 * Holds the two-byte command control word that is written at TELREVEX address 770, and turns flag
 * requests into writes of that word. An instance is either a board with its own word or a parent
 * with Childs; the getter forwards to a single child or returns zeros when there are several, and
 * the setter copies a new word into a single child. Each change raises one FlagChanged per
 * differing bit, then PropertyChanged, and marks NeedToWrite unless the change comes from a device
 * read. The reset routines pulse a flag: set it, WriteOnDevice, clear it, write again. Alarm
 * resets also pulse the parent dispenser's FPGA reset word.
 */
namespace syriRo.Protocol
{

  #region Using directives
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using syriRo.Dispenser;
  using hDispenserInterfaces;
  using hTELREVEXConnectionHelper;
  #endregion


  public class TELREVEXWriteCommandsControlWordArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteCommandsControlWordArgs>, IHasGetFlagAndEvent
  {
    #region Private fields

    /// <summary>
    /// The board's own word. It is only returned by the getter when the instance has no children.
    /// </summary>
    private byte[] _CmdsControlWord;

    /// <summary>
    /// This field is static, so one lock serialises SetFlag across every instance of this class,
    /// parents and boards alike.
    /// </summary>
    private static object _LockObject = new object();

    #endregion


    #region .ctor

    public TELREVEXWriteCommandsControlWordArgs() : base()
    {
      // Every other constructor chains here, so the field is never null when the setter compares
      // it with SequenceEqual.
      _CmdsControlWord = new byte[SAETNOfBytes];
    }

    public TELREVEXWriteCommandsControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this()
    {
      this.RefreshDrv = pRefreshDrv;
    }

    public TELREVEXWriteCommandsControlWordArgs(SAETPCPRev1Dispenser pParentDispenser) : this()
    {
      // The reset routines need the parent dispenser to read alarm and logical status and to reach
      // the FPGA command word.
      this.ParentDispenser = pParentDispenser;
    }

    #endregion


    #region ITelrevexSTMWriteStruct interface implementation for class

    /// <summary>
    ///   Indica il valore del campo CmdsControlWord.
    /// </summary>
    public byte[] CmdsControlWord
    {
      get
      {

        if (HasChilds)
        {
          if (Childs.Count == 1)
          {
            return ((TELREVEXWriteCommandsControlWordArgs)Childs[0]).CmdsControlWord;
          }
          else
          {
            // With several children there is no single word to report. A new zero array is
            // returned, and any edits made to it are lost.
            return new byte[SAETNOfBytes];
          }
        }
        else
        {
          return _CmdsControlWord;
        }
      }
      set
      {
        // Assigning an equal array is a no-op: no events and NeedToWrite is left unchanged. A null
        // value throws here, and FromTELREVEXByteArray turns that into false.
        if (!_CmdsControlWord.SequenceEqual(value) || (HasChilds && (Childs.Count == 1) && !CmdsControlWord.SequenceEqual(value)))
        {
          List<E_TELREVEXCmdFlags> tMyDiffFlitChanged = new List<E_TELREVEXCmdFlags>();
          // Walks every name in E_TELREVEXCmdFlags and compares old and new bit by bit. The
          // differences are collected before the field is replaced, so each changed flag gets
          // exactly one FlagChanged.
          string[] tMyValueToSet = Enum.GetNames(typeof(E_TELREVEXCmdFlags));
          E_TELREVEXCmdFlags tMyFlag = E_TELREVEXCmdFlags.AbortSW;
          foreach (string tMyCurrString in tMyValueToSet)
          {
            tMyFlag = (E_TELREVEXCmdFlags)Enum.Parse(typeof(E_TELREVEXCmdFlags), tMyCurrString);
            // The new value is compared with the stored field, not with the getter. For a parent,
            // events therefore reflect the parent's own copy.
            if (value.GetFlag((int)tMyFlag) != _CmdsControlWord.GetFlag((int)tMyFlag))
            {
              tMyDiffFlitChanged.Add(tMyFlag);
            }
          }
          // The caller's array reference is stored. Later edits to that array change the word
          // without going through this setter.
          _CmdsControlWord = value;
          // Only a single child is kept in step. With more children, only the parent's field
          // changes.
          if (HasChilds && (Childs.Count == 1))
          {
            ((TELREVEXWriteCommandsControlWordArgs)Childs[0]).CmdsControlWord = value;
          }
          foreach (E_TELREVEXCmdFlags tMyChangedFlit in tMyDiffFlitChanged)
          {
            // Events fire after the field is replaced, so a handler that reads the word through
            // OnFlagChanged sees the new value.
            OnFlagChanged(tMyChangedFlit);
          }
          OnPropertyChanged("CmdsControlWord");
          // Values loaded by a device refresh are not queued to be written back.
          if (!IsRefreshingVariablesAfterReadDevice)
          {
            NeedToWrite = true;
          }
        }
      }
    }

    /// <summary>
    /// A failed assignment, such as a null array, returns false instead of throwing.
    /// </summary>
    public override bool FromTELREVEXByteArray(byte[] pByteArray)
    {
      bool tRet = false;
      try
      {
        CmdsControlWord = pByteArray;
        tRet = true;
      }
      catch
      {
        tRet = false;
      }
      return tRet;
    }

    public override void PopulateWriteAreaByteArray(hCommunicationProtocol.TELREVEX.TelrevexSTMWriteAreaArgs pArgs)
    {
      try
      {
        // The raw field is sent, not the getter, so a parent writes its own stored copy.
        pArgs.ByteArray = _CmdsControlWord;
      }
      catch
      {
        throw;
      }
    }

    #endregion


    # region IHasGetAndSetFlags interface implementation

    public bool GetFlag(int pFlag)
    {
      return GetFlag((E_TELREVEXCmdFlags)pFlag)
      ;
    }

    public bool GetFlag(E_TELREVEXCmdFlags pFlag)
    {
      try
      {
        // This reads through the getter, so a parent with several children reads the zero array.
        return CmdsControlWord.GetFlag((int)pFlag); //true(1) if the flag's on.
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public bool GetFlag(int pBoardIndex, E_TELREVEXCmdFlags pFlag)
    {
      try
      {
        // A matching BoardIndex reads this instance. Any other value indexes Childs directly, so
        // it must be a valid child position.
        if (pBoardIndex == BoardIndex)
        {
          return GetFlag(pFlag);
    }
        else
        {
          return ((TELREVEXWriteCommandsControlWordArgs)Childs[pBoardIndex]).GetFlag(pFlag);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public void SetFlag(E_TELREVEXCmdFlags pFlag, bool pValue)
    {
      try
      {
        lock (_LockObject)
        {
          // The work is done on a clone so that _CmdsControlWord still holds the old word when the
          // setter compares bits and raises FlagChanged.
          byte[] tMyStartingWord = (byte[])CmdsControlWord.Clone();
          // Only setting a flag clears its conflicting flags. Clearing a flag changes just that
          // one bit.
          if (pValue)
          {
            switch (pFlag)
            {
              // These commands are independent of each other and clear nothing else.
              case E_TELREVEXCmdFlags.StartVolumetricDispense:
              case E_TELREVEXCmdFlags.StartGravimetricDispense:
              case E_TELREVEXCmdFlags.AbortSW:
              case E_TELREVEXCmdFlags.ResetAgitation:
              case E_TELREVEXCmdFlags.ResetAlarms:
              case E_TELREVEXCmdFlags.IsCumulativePumpAlarmBlocker:
              case E_TELREVEXCmdFlags.IsLevelAlarmBlocker:
              case E_TELREVEXCmdFlags.IsAnalogicInputAlarmBlocker:
              case E_TELREVEXCmdFlags.ResetInitializationRequired:
                break;
              // Opening and closing the cap exclude each other, so raising one drops the other.
              case E_TELREVEXCmdFlags.OpenCap:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.CloseCap, false);
                break;
              case E_TELREVEXCmdFlags.CloseCap:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.OpenCap, false);
                break;
              // The four elevator commands exclude each other, and raising one clears the other
              // three in the same word. Example: with MoveElevatorDown set,
              // SetFlag(MoveElevatorUp, true) makes one assignment and raises two FlagChanged
              // events, one for Down and one for Up.
              case E_TELREVEXCmdFlags.MoveElevatorUp:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorDown, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.StartPuncherProcedure, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.ElevatorGoToPosition, false);
                break;
              case E_TELREVEXCmdFlags.MoveElevatorDown:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorUp, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.StartPuncherProcedure, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.ElevatorGoToPosition, false);
                break;
              case E_TELREVEXCmdFlags.StartPuncherProcedure:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorDown, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorUp, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.ElevatorGoToPosition, false);
                break;
              case E_TELREVEXCmdFlags.ElevatorGoToPosition:
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorDown, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.MoveElevatorUp, false);
                tMyStartingWord = tMyStartingWord.SetFlag((int)E_TELREVEXCmdFlags.StartPuncherProcedure, false);
                break;

              default:
                break;
            }
          }
          // The clears and the target bit land in a single assignment, so the device never sees a
          // half-updated word.
          CmdsControlWord = tMyStartingWord.SetFlag((int)pFlag, pValue);
        }
      }
      catch
      {
        throw;
      }
    }

    public void SetFlag(int pBoardIndex, E_TELREVEXCmdFlags pFlag, bool pValue)
    {
      try
      {
        if (pBoardIndex == BoardIndex)
        {
          SetFlag(pFlag, pValue);
      }
      else
      {
          ((TELREVEXWriteCommandsControlWordArgs)Childs[pBoardIndex]).SetFlag(pFlag, pValue);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    /// <summary>
    /// For a board with a parent dispenser, initialization is also reset only when that board's
    /// logical status reports InitializationRequired. A parent, or a board without a dispenser,
    /// passes true. Any exception is logged and returns false.
    /// </summary>
    public bool ResetAlarms()
    {
      bool tRet = false;
      try
      {
        if ((_ParentDispenser != null) && (!HasChilds))
        {
          tRet = ResetAlarms(_ParentDispenser.Status.GeneralStatus.LogicalStatus.GetCastedChild(BoardIndex).InitializationRequired);
        }
        else
        {
          tRet = ResetAlarms(true);
        }
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    public bool ResetAlarms(bool pResetInitializationAlso)
    {
      bool tRet = false;
      try
      {
        if (HasChilds)
        {
          if (pResetInitializationAlso)
          {
            // Enumerable.All stops at the first child that returns false, so the children after it
            // are not reset.
            tRet = CastedChilds.All(myItem => myItem.ResetAlarms());
          }
          else
          {
            tRet = CastedChilds.All(myItem => myItem.ResetAlarms(false));
          }
        }
        else
        {
          bool tRetDevice = true;
          bool tRetFPGA = true;
          bool tMyDeviceAlarmExist = false;
          if (!pResetInitializationAlso)
          {
            // With no initialization reset requested, the device pulse is sent only if some alarm
            // word has a set byte. This scans the alarm words of all boards, not only this one.
            foreach (TELREVEXGetAlarmsStatusResult tMyAlarm in _ParentDispenser.Status.GeneralStatus.Alarms.CastedChilds)
            {
              List<byte> tMyAlarmsWordList = tMyAlarm.AlarmsWord.ToList();
              // Any nonzero byte counts as an alarm, except a value of 32 whose first occurrence
              // in the word is at position 8.
              if (tMyAlarmsWordList.Any(item2 => tMyAlarmsWordList.IndexOf(item2) == 8 ? (item2 > 0 && (item2 != 32)) : item2 > 0))
              {
                tMyDeviceAlarmExist = true;
              }
            }
          }
          else
          {
            // When initialization is also reset, the pulse is sent unconditionally.
            tMyDeviceAlarmExist = true;
          }
          if (tMyDeviceAlarmExist)
          {
            SetFlag(E_TELREVEXCmdFlags.ResetAlarms, true);
            if (pResetInitializationAlso)
            {
              SetFlag(E_TELREVEXCmdFlags.ResetInitializationRequired, true);
            }
            var tMyRes1 = WriteOnDevice();
            if (tMyRes1.CmdExecuted)
            {
              // The flag stays set for 500 ms before it is cleared. This blocks the calling
              // thread.
              System.Threading.Tasks.Task.Delay(500).Wait();
              SetFlag(E_TELREVEXCmdFlags.ResetAlarms, false);
              if (pResetInitializationAlso)
              {
                SetFlag(E_TELREVEXCmdFlags.ResetInitializationRequired, false);
              }
              tRetDevice = WriteOnDevice().CmdExecuted;
              if (!tRetDevice)
              {
                // In these warnings, false marks a failed clearing write and true marks a failed
                // setting write.
                _Log.WarnFormat("Unable to write 'ResetAlarms' command = {0} on board {1}", false, BoardIndex);
              }
            }
            else
            {
              _Log.WarnFormat("Unable to write 'ResetAlarms' command = {0} on board {1}", true, BoardIndex);
              tRetDevice = false;
            }
          }

          // The FPGA check runs whether or not the device pulse was sent or succeeded. Example: no
          // device alarm (tRetDevice stays true) and a failed FPGA write gives false.
          tRetFPGA = ResetFPGAAlarm(false);
          tRet = tRetDevice & tRetFPGA;
        }
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    /// <summary>
    /// The Reset flag of this board's FPGA command word is pulsed when the board's alarm status has
    /// FPGAAlarm set, or when pResetAnyway is true. If neither holds, nothing is written and the
    /// result is true.
    /// </summary>
    public bool ResetFPGAAlarm(bool pResetAnyway)
    {
      bool tRetFPGA = true;
      try
      {
        if (HasChilds)
        {
          tRetFPGA = CastedChilds.All(myItem => myItem.ResetFPGAAlarm(pResetAnyway));
        }
        else
        {
          if (_ParentDispenser.Status.GeneralStatus.Alarms.CastedChilds[BoardIndex].GetFlag(E_TELREVEXAlarmFlags.FPGAAlarm) || pResetAnyway)
          {
            // Reset FPGA anyway

            // Write 0x00 FF Cmd word
            _ParentDispenser.CastedDispenserCommands.FPGACommandsCW.CastedChilds[BoardIndex].SetFlag(E_SAETFPGACmdFlags.Reset, true);
            // This uses the same pulse as the device alarm reset: write Reset set, wait 500 ms,
            // clear it, write again. Failure of either write returns false.
            if (_ParentDispenser.CastedDispenserCommands.FPGACommandsCW.CastedChilds[BoardIndex].WriteOnDevice().CmdExecuted)
            {
              _Log.Debug(string.Format("'ResetFPGA' command properly written = true on board {0} (reset anyway = {1})", BoardIndex, pResetAnyway));
              System.Threading.Tasks.Task.Delay(500).Wait();
              _ParentDispenser.CastedDispenserCommands.FPGACommandsCW.CastedChilds[BoardIndex].SetFlag(E_SAETFPGACmdFlags.Reset, false);
              tRetFPGA = _ParentDispenser.CastedDispenserCommands.FPGACommandsCW.CastedChilds[BoardIndex].WriteOnDevice().CmdExecuted;
              if (tRetFPGA)
              {
                _Log.Debug(string.Format("'ResetFPGA' command properly written = false on board {0} (reset anyway = {1})", BoardIndex, pResetAnyway));
              }
              else
              {
                _Log.Warn(string.Format("Unable to write 'ResetFPGA' command = false on board {0} (reset anyway = {1})", BoardIndex, pResetAnyway));
              }
            }
            else
            {
              _Log.Warn(string.Format("Unable to write 'ResetFPGA' command = true on board {0} (reset anyway = {1})", BoardIndex, pResetAnyway));
              tRetFPGA = false;
            }
          }
          else
          {
            _Log.Debug(string.Format("Reset FPGA not required on board {0} (reset anyway = {1})", BoardIndex, pResetAnyway));
          }
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        tRetFPGA = false;
      }
      return tRetFPGA;
    }

    /// <summary>
    /// Returns true only when both the setting write and the clearing write succeed. A parent
    /// requires this of every child, stopping at the first failure.
    /// </summary>
    public bool ResetInitializationRequired()
    {
      bool tRet = false;
      try
      {
        if (HasChilds)
        {
          tRet = CastedChilds.All(myItem => myItem.ResetInitializationRequired());
        }
        else
        {
          SetFlag(E_TELREVEXCmdFlags.ResetInitializationRequired, true);
          var tMyRes1 = WriteOnDevice();
          if (tMyRes1.CmdExecuted)
          {
            // Unlike the alarm reset, the flag is cleared right away, with no 500 ms hold.
            SetFlag(E_TELREVEXCmdFlags.ResetInitializationRequired, false);
            if (!WriteOnDevice().CmdExecuted)
            {
              _Log.WarnFormat("Unable to write 'ResetInitializationRequired' command = {0} on board {1}", false, BoardIndex);
            }
            else
            {
            tRet = true;
        }
          }
          else
          {
            _Log.WarnFormat("Unable to write 'ResetInitializationRequired' command = {0} on board {1}", true, BoardIndex);
          }
        }
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    /// <summary>
    /// The three blocking checks ignore their argument and read only the matching blocker flag.
    /// Errors are logged and reported as false.
    /// </summary>
    internal bool IsAnalogicInputAlarmBlocking(IAlarm pArgs)
    {
      bool tRet = false;
      try
      {
        tRet = GetFlag(E_TELREVEXCmdFlags.IsAnalogicInputAlarmBlocker);
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    internal bool IsPumpBlockedAlarmBlocking(IAlarm pArgs)
    {
      bool tRet = false;
      try
      {
        tRet = GetFlag(E_TELREVEXCmdFlags.IsCumulativePumpAlarmBlocker);
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    internal bool IsLevelAlarmBlocking(IAlarm pArgs)
    {
      bool tRet = false;
      try
      {
        tRet = GetFlag(E_TELREVEXCmdFlags.IsLevelAlarmBlocker);
      }
      catch (Exception ex)
      {
        tRet = false;
        _Log.Error("Runtime error", ex);
      }
      return tRet;
    }

    public void ResetAllCommands()
    {
      try
      {
        if (HasChilds)
        {
          foreach (var tMyChild in CastedChilds)
          {
            tMyChild.ResetAllCommands();
          }
        }
        else
        {
          // Byte 0 is cleared entirely, and byte 1 loses only bit 0. Example: {0x12, 0x05} becomes
          // {0x00, 0x04}. This relies on the field having at least two bytes.
          CmdsControlWord = new byte[]{
            0x00,
            (byte)(_CmdsControlWord[1] & 0xFE)
          };
          // After the assignment, NeedToWrite is true if the word changed, or if a write was
          // already pending.
          _Log.InfoFormat("Abort commands request on board {0}. AbortNeeded={1}, Sent={2}", BoardIndex, NeedToWrite, NeedToWrite);
          if (NeedToWrite)
          {
            // The result of the write is not checked.
            WriteOnDevice();
          }

        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    #endregion


    #region Events

    public event EventHandler FlagChanged;

    private void OnFlagChanged(E_TELREVEXCmdFlags pChangedFlag)
    {
      // Handlers receive a TELREVEXChangedFlagEventSender as the sender, while the EventArgs is
      // empty.
      if (FlagChanged != null)
      {
        TELREVEXChangedFlagEventSender tMySender = new TELREVEXChangedFlagEventSender();
        tMySender.Flag = pChangedFlag;
        tMySender.BoardIndex = BoardIndex;
        // The value is read through GetFlag(BoardIndex, ...), which resolves to this instance and
        // so returns the bit just stored.
        tMySender.Value = GetFlag(BoardIndex, pChangedFlag);
        tMySender.ByteArray = CmdsControlWord;
        FlagChanged(tMySender, EventArgs.Empty);
      }
    }

    #endregion


    #region ITelrevexSTMWriteStruct implementation for framework

    /// <summary>
    ///   Indica il valore del campo indirizzo TELREVEX dei dati letti
    /// </summary>
    public override int TELREVEXAddress
    {
      get
      {
        // This is the fixed write address of the word. The FPGA and pump words use 831 and 772.
        return 770;
      }
    }

    /// <summary>
    ///   Indica il numero di bytes da trasferire, comprendendo anche quello specifico del comando TELREVEX.
    /// </summary>
    public override int SAETNOfBytes
    {
      get
      {
        // The word length. It also sizes the field and the zero word that a parent with several
        // children returns.
        return 2;
      }
    }

    #endregion
  }
}

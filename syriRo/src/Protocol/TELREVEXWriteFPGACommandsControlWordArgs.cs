/*
 * Holds the one-byte FPGA command word written at address 831, using the same parent/child pattern
 * as the command control word. The getter forwards to a single child or returns a zero byte. The
 * setter copies into a single child and marks NeedToWrite unless the change comes from a refresh.
 * No per-flag events are raised. The word is available only on a board whose version reports FPGA
 * commands. ResetFPGAAlarm in the command control word class pulses its Reset flag.
 */
namespace syriRo.Protocol
{

  #region Using directives
  using System;
  using System.Linq;
  using hCommunicationProtocol.TELREVEX;
  using hDispenserInterfaces;
  using syriRo.Dispenser;
    using hTELREVEXConnectionHelper;
  #endregion


  public class TELREVEXWriteFPGACommandsControlWordArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteFPGACommandsControlWordArgs>, IHasGetFlag
  {
    #region Private fields
    
    private byte[] _CmdsControlWord;

    /// <summary>
    /// This lock is static, so it serialises SetFlag across all instances of this class.
    /// </summary>
    private static object _LockObject = new object();

    #endregion


    #region .ctor

    public TELREVEXWriteFPGACommandsControlWordArgs()
      : base()
    {
      _CmdsControlWord = new byte[SAETNOfBytes];
    }

    public TELREVEXWriteFPGACommandsControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
      : this()
    {
      this.RefreshDrv = pRefreshDrv;
    }

    public TELREVEXWriteFPGACommandsControlWordArgs(SAETPCPRev1Dispenser pParentDispenser) : this()
    {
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
            return ((TELREVEXWriteFPGACommandsControlWordArgs)Childs[0]).CmdsControlWord;
          }
          else
          {
            // With several children a new zero byte is returned, and any edits made to it are
            // lost.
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
        // Unlike the command control word, a change here raises only PropertyChanged and no
        // FlagChanged.
        if (!_CmdsControlWord.SequenceEqual(value) || (HasChilds && (Childs.Count == 1) && !CmdsControlWord.SequenceEqual(value)))
        {
          // The caller's array reference is stored, not a copy.
          _CmdsControlWord = value;
          if (HasChilds && (Childs.Count == 1))
          {
            ((TELREVEXWriteFPGACommandsControlWordArgs)Childs[0]).CmdsControlWord = value;
          }
          OnPropertyChanged("CmdsControlWord");
          if (!IsRefreshingVariablesAfterReadDevice)
          {
            NeedToWrite = true;
          }
        }
      }
    }

    public override bool IsAvailableOnThisBoard
    {
      get
      {
        bool tRet = false;
        try
        {
          // Only a board, with no children, whose BoardIndex lies within the driver's board list
          // can answer. Parents, and boards with no version data, report false.
          if (!HasChilds && (BoardIndex >= 0) && ((RefreshDrv != null) && ((RefreshDrv.SPDrv != null) && (BoardIndex < RefreshDrv.SPDrv.Count))))
          {
            TelrevexSTMGetVersionResult tMyVerRes = RefreshDrv.SPDrv[BoardIndex].Version;
            if (tMyVerRes != null)
            {
              tRet = tMyVerRes.HasFPGACommands;
            }
          }
        }
        catch (Exception ex)
        {
          _Log.Error("Runtime error", ex);
          tRet = false;
        }
        return tRet;
      }
    }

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
        // A failed assignment, such as a null array, returns false instead of throwing.
        tRet = false;
      }
      return tRet;
    }

    /// <summary>
    ///   Popolo l'array di bytes necessario per l'invio 
    /// </summary>
    public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
    {
      try
      {
        // The raw field is sent, not the getter.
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
      return GetFlag((E_SAETFPGACmdFlags)pFlag)
      ;
    }

    public bool GetFlag(E_SAETFPGACmdFlags pFlag)
    {
      try
      {
        return CmdsControlWord.GetFlag((int)pFlag); //true(1) if the flag's on.
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public bool GetFlag(int pBoardIndex, E_SAETFPGACmdFlags pFlag)
    {
      try
      {
        // A matching BoardIndex reads this instance. Any other value indexes Childs directly.
        if (pBoardIndex == BoardIndex)
        {
          return GetFlag(pFlag);
        }
        else
        {
          return ((TELREVEXWriteFPGACommandsControlWordArgs)Childs[pBoardIndex]).GetFlag(pFlag);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public void SetFlag(E_SAETFPGACmdFlags pFlag, bool pValue)
    {
      try
      {
        lock (_LockObject)
        {
          // A clone is modified so that the setter can compare the old and new words. No other
          // flag is cleared.
          byte[] tMyStartingWord = (byte[])CmdsControlWord.Clone();
          tMyStartingWord = tMyStartingWord.SetFlag((int)pFlag, pValue); 
          CmdsControlWord = tMyStartingWord.SetFlag((int)pFlag, pValue);
        }
      }
      catch
      {
        throw;
      }
    }

    public void SetFlag(int pBoardIndex, E_SAETFPGACmdFlags pFlag, bool pValue)
    {
      try
      {
        if (pBoardIndex == BoardIndex)
        {
          SetFlag(pFlag, pValue);
        }
        else
        {
          ((TELREVEXWriteFPGACommandsControlWordArgs)Childs[pBoardIndex]).SetFlag(pFlag, pValue);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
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
        // The fixed write address of this word.
        return 831;
      }
    }

    /// <summary>
    ///   Indica il numero di bytes da trasferire, comprendendo anche quello specifico del comando TELREVEX.
    /// </summary>
    public override int SAETNOfBytes
    {
      get
      {
        // One byte, which also sizes the field and the zero word returned by the getter.
        return 1;
      }
    }
    #endregion
  }
}

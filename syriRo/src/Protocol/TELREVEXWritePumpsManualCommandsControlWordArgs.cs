/*
 * Holds the manual pump command word, three bytes per board, written at address 772. A parent's
 * word is its children's words joined in child order. Assigning a parent word slices it back into
 * the children three bytes at a time. On a parent, flag access takes a global circuit index, which
 * TELREVEXBoardIndexCircuits splits into a board and a pump bit on that board. ResetAll zeroes the
 * words through the same setter.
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


  public class TELREVEXWritePumpsManualCommandsControlWordArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWritePumpsManualCommandsControlWordArgs>
  {
    #region Private fields
    /// <summary>
    /// On a board this holds three bytes of pump bits. On a parent it holds whatever array was last
    /// assigned.
    /// </summary>
    private byte[] _PumpsCmdsControlWord;   

    private static object _LockObject = new object();
    #endregion


    #region .ctor

    public TELREVEXWritePumpsManualCommandsControlWordArgs()
      : base()
    {
      _PumpsCmdsControlWord = new byte[SAETNOfBytes];
    }

    public TELREVEXWritePumpsManualCommandsControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
      : this()
    {
      this.RefreshDrv = pRefreshDrv;
    }

    public TELREVEXWritePumpsManualCommandsControlWordArgs(SAETPCPRev1Dispenser pParentDispenser)
      : this()
    {
      this.ParentDispenser = pParentDispenser;
    }

    #endregion


    #region ITelrevexSTMWriteStruct implementation for class

    /// <summary>
    ///   Indica il valore del campo PumpsCmdsControlWord.
    /// </summary>
    public byte[] PumpsCmdsControlWord
    {
      get
      {
        byte[] tMyRes = null;
        // Example: two children holding {1,0,0} and {0,2,0} give {1,0,0,0,2,0}. A null child
        // contributes three zero bytes.
        if (HasChilds)
        {
          System.Collections.Generic.List<byte> tMyRet = new System.Collections.Generic.List<byte>();
          foreach (var tMyBoard in Childs)
          {
            if (tMyBoard != null)
            {
              tMyRet.AddRange(((TELREVEXWritePumpsManualCommandsControlWordArgs)tMyBoard).PumpsCmdsControlWord);
            }
            else
            {
              tMyRet.AddRange(new byte[SAETNOfBytes]);
            }
          }
          tMyRes = tMyRet.ToArray();                    
        }
        else
        {
          tMyRes = _PumpsCmdsControlWord;
        }            
        return tMyRes;
      }
      set
      {
        // The value is compared with the stored field, not the joined children. A parent therefore
        // ignores a value equal to its last assignment even if the children changed since.
        if (!_PumpsCmdsControlWord.SequenceEqual(value))
        {
          _PumpsCmdsControlWord = value;
          if (HasChilds)
          {
            for (int tMyBoardIndex = 0; tMyBoardIndex < Childs.Count; tMyBoardIndex++)
            {
              TELREVEXWritePumpsManualCommandsControlWordArgs tMyChild = Childs[tMyBoardIndex] as TELREVEXWritePumpsManualCommandsControlWordArgs;
              for (int i = 0; i < SAETNOfBytes; i++)
              {
                try
                {
                  // Bytes are written straight into the child's array, so the child raises no
                  // PropertyChanged and its NeedToWrite is not set. Example: with a six-byte
                  // value, board 1 byte 0 takes value[3]. A short value or a null child is skipped
                  // silently.
                  tMyChild.PumpsCmdsControlWord[i] = _PumpsCmdsControlWord[(tMyBoardIndex * SAETNOfBytes) + i];
                }
                catch
                {
                }
              }
            }                    
          }
          OnPropertyChanged("PumpsCmdsControlWord");
          if (!IsRefreshingVariablesAfterReadDevice)
          {
            // Only the instance that was assigned is marked as needing a write.
            NeedToWrite = true;
          }
        }
      }
    }

    public override bool FromTELREVEXByteArray(byte[] pByteArray)
    {
      bool tRet = false;
      try
      {
        PumpsCmdsControlWord = pByteArray;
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
        // For a parent this sends the last assigned array, not the joined children.
        pArgs.ByteArray = _PumpsCmdsControlWord;
      }
      catch
      {
        throw;
      }
    }

    #endregion


    # region IHasGetAndSetFlags interface implementation

    public bool GetFlag(int pIndex)
    {
      try
      {
        bool tMyResult = false;

        if (HasChilds)
        {
          // For a parent, pIndex is a global circuit index. TELREVEXBoardIndexCircuits splits it into
          // a board and a pump position on that board.
          TELREVEXBoardIndexCircuits tMyBoardIndex = new TELREVEXBoardIndexCircuits() { CircuitIndex = pIndex };
          tMyResult = ((Childs[tMyBoardIndex.BoardIndex] as TELREVEXWritePumpsManualCommandsControlWordArgs).GetFlag(tMyBoardIndex.PumpIndexOnBoard));
        }
        else
        {
          // On a board, pIndex is a plain bit index into its three bytes.
          tMyResult = PumpsCmdsControlWord.GetFlag(pIndex); //true(1) if the flag's on.     
        }

        return tMyResult;
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }
    
    public bool GetFlag(int pBoardIndex, int pIndex)
    {
      try
      {
        // A matching BoardIndex uses this instance. Any other value indexes Childs and passes
        // pIndex through unchanged.
        if (pBoardIndex == BoardIndex)
        {
          return GetFlag(pIndex);
        }
        else
        {
          return ((TELREVEXWritePumpsManualCommandsControlWordArgs)Childs[pBoardIndex]).GetFlag(pIndex);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public void SetFlag(int pIndex, bool pValue)
    {
      try
      {
        // The recursive call into a child takes the same static lock again. C# lock allows this on
        // the same thread.
        lock (_LockObject)
        {
          if (HasChilds)
          {
            TELREVEXBoardIndexCircuits tMyBoardIndex = new TELREVEXBoardIndexCircuits() { CircuitIndex = pIndex };
            (Childs[tMyBoardIndex.BoardIndex] as TELREVEXWritePumpsManualCommandsControlWordArgs).SetFlag(tMyBoardIndex.PumpIndexOnBoard, pValue);
          }
          else
          {
            // This is a read-modify-write through the getter and the setter, so the setter's
            // comparison and NeedToWrite handling apply.
            PumpsCmdsControlWord = PumpsCmdsControlWord.SetFlag(pIndex, pValue);
          }                    
        }
      }
      catch
      {
        throw;
      }
    }

    public void SetFlag(int pBoardIndex, int pIndex, bool pValue)
    {
      try
      {
        if (pBoardIndex == BoardIndex)
        {
          SetFlag(pIndex, pValue);
        }
        else
        {
          ((TELREVEXWritePumpsManualCommandsControlWordArgs)Childs[pBoardIndex]).SetFlag(pIndex, pValue);
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    public void ResetAll()
    {
      try
      {
        // IsBroadcast, not HasChilds, decides here. A parent that is not broadcast zeroes its
        // joined word through the setter, which then slices zeros into the children.
        if (IsBroadcast)
        {
          foreach (var tMyBoard in Childs)
          {
            ((TELREVEXWritePumpsManualCommandsControlWordArgs)tMyBoard).ResetAll();
          }
        }
        else
        {
          // The length follows the getter: three bytes on a board, three times the child count on
          // a parent.
          byte[] tMyAll0 = new byte[PumpsCmdsControlWord.Length];
          for (int i = 0; i < tMyAll0.Length; i++)
          {
            tMyAll0[i] = 0;
          }
          PumpsCmdsControlWord = tMyAll0;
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
        return 772;
      }
    }

    /// <summary>
    ///   Indica il numero di bytes da trasferire, comprendendo anche quello specifico del comando TELREVEX.
    /// </summary>
    public override int SAETNOfBytes
    {
      get
      {
        // The bytes per board. This is also the slice width used by the getter and the setter.
        return 3;
      }
    }

    #endregion
  }
}

using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using velveVex;
using hStorageManagementPCL;
using hDispenserInterfaces;
using syriRo.Protocol;
using hUnitConverter;

using hSharedStringsPCL.Properties;

namespace syriRo.Dispenser
{
  /// <summary>
  /// Classe definente un agitatore
  /// </summary>
  public class TELREVEXAgitationItemConfiguration : hSynchronizableBaseItem,IXElementSerializableItem
  {
    private IUnit _HoursMinutesUnit;
    private IUnit _MinutesSecondsUnit;
    /// <summary>
    /// Default agitation cycle is 60000 ms on (1 minute) followed by 7200000 ms off (2 hours); the
    /// derived output class resets both to zero.
    /// </summary>
    protected int _TimeOnMsec=60000;
    protected int _TimeOffMsec=7200000;   
    private TELREVEXDispenserFeatures _Parent;
    private int _BoardIndex;
    private int _Index;
    private bool _IsAvailable=true;
    public TELREVEXDispenserFeatures Parent
    {
      get {return _Parent;}
      set
      {
        // Parent also drives ParentDispenser and the lazily cached units, so both names are raised
        // on change.
        if (value!=_Parent)
        {
          _Parent=value;
          OnPropertyChanged("Parent");
          OnPropertyChanged("ParentDispenser");
        }
      }
    }

    public SAETPCPRev1Dispenser ParentDispenser
    {
      get
      {
        // Null when this item is not yet attached to features or the features have no dispenser;
        // callers must handle null.
        if (Parent!=null && Parent.Parent!=null) return Parent.Parent;
        else return null;
      }
    }


  /// <summary>
  /// Tempo in ms del periodo di attivazione degli agitatori
  /// </summary>
  public int TimeOnMsec
  {
    get 
    {
      return _TimeOnMsec;  
    }
    set
    {
      if (_TimeOnMsec!=value)
      {
        _TimeOnMsec=value;
        OnPropertyChanged("TimeOnMsec");
      }
    }
  }

  /// <summary>
  /// Tempo in ms del periodo di disattivazione degli agitatori
  /// </summary>
  public int TimeOffMsec
  {
    get 
    {
      return _TimeOffMsec;
    }
    set
    {
      if (_TimeOffMsec!=value)
      {
        _TimeOffMsec=value;
        OnPropertyChanged("TimeOffMsec");
      }
    }
  }


    /// <summary>
    /// Indica la board sulla quale è connesso questo agitatore.
    /// 0=board ingresso stazione
    /// 1=board uscita oli
    /// </summary>
    public int BoardIndex
    {
        set
        {
            if (_BoardIndex != value)
            {
                _BoardIndex = value;
                OnPropertyChanged("BoardIndex");
            }
        }
        get
        {
            return _BoardIndex;
        }
    }

    /// <summary>
    /// Indica l'indice di questo agitatore all'interno della board selezionata.
    /// Salvato su file XML
    /// 0,1,2,3
    /// </summary>
    public int Index
    {
        get
        {
            return _Index;
        }
        set
        {
            if (_Index != value)
            {
                _Index = value;
                OnPropertyChanged("Index");
                // BoardOutputFlag and the group number are derived from Index, so bindings on them
                // are refreshed here too.
                OnPropertyChanged("BoardOutputFlag");
                OnPropertyChanged("AgitationGroupNumber");
                OnPropertyChanged("AgitationGroupNumberDescription");
               
            }
        }
    }

    /// <summary>
    /// Indica l'indice di questo agitatore all'interno dell'elenco degli agitatori selezionati da testo.
    /// 1,2,3,4
    /// </summary>
    public int AgitationGroupNumber
    {
      // One-based number shown to the user; Index 0 gives group 1.
      get { return Index+1; }  
    }



    /// <summary>
    /// Restituisce il codice del canale di uscita del gruppo agitatori
    /// </summary>
    public virtual E_TELREVEXPhysicalOutputFlags BoardOutputFlag
    {
      get
      {
        // Virtual so the output subclass can map the same Index onto its own channel table.
        return GetBoardOutputFlag(Index);
      }
    }

    /// <summary>
    /// Restituisce il codice in formato stringa del canale di uscita del gruppo agitatori
    /// </summary>
    public string BoardOutputFlagStr
    {
      get
      {
        string Str = "";
        try
        {
          switch (BoardOutputFlag)
          {
            case E_TELREVEXPhysicalOutputFlags.OAgitationGr1:
              // The number restarts per board in steps of three: BoardIndex 1 with Gr2 gives 1*3+2
              // = 5.
              Str = string.Format("{0} {1}", Resources.AgitationGr, BoardIndex*3+1);
              break;
            case E_TELREVEXPhysicalOutputFlags.OAgitationGr2:
              Str = string.Format("{0} {1}", Resources.AgitationGr, BoardIndex * 3 + 2);
              break;
            case E_TELREVEXPhysicalOutputFlags.OAgitationGr3:
              Str = string.Format("{0} {1}", Resources.AgitationGr, BoardIndex * 3 + 3);
              break;
            // Non-agitation channels have no label and yield an empty string.
            case E_TELREVEXPhysicalOutputFlags.OExt01:
              break;
            case E_TELREVEXPhysicalOutputFlags.OExt02:
              break;
            case E_TELREVEXPhysicalOutputFlags.OExt03:
              break;
            case E_TELREVEXPhysicalOutputFlags.OCapCmd:
              break;
            case E_TELREVEXPhysicalOutputFlags.OCapDirection:
              break;
            case E_TELREVEXPhysicalOutputFlags.OElevatorCmd:
              break;
            case E_TELREVEXPhysicalOutputFlags.OElevatorDirection:
              break;
            default:
              break;
          }
        }
        catch (Exception iEx)
        {
          // Errors are logged and swallowed, so the caller still gets the empty string.
          _Log.Error(@"Runtime error", iEx);
        }
        return Str;
      }
    }

    /// <summary>
    /// Restituisce la lista dei canister gestiti da questo gruppo agitatori
    /// </summary>
    public IEnumerable<ICanister> ManagedCanisters
    {
      get
      {
        try
        {
          if (ParentDispenser!=null && ParentDispenser.Canisters!=null )
          {
            // The query is deferred: it reads the canister list and each AgitationGroupIndex when
            // enumerated, not when the property is read.
            return ParentDispenser.Canisters.Where(myItem => (myItem.Settings!=null && myItem.Settings.AgitationGroupIndex.Equals(Index)));
            
          }
          // Null, not an empty sequence, when there is no dispenser or canister list.
          return null;
        }
        catch (Exception iEx)
        {
          _Log.Error(@"Runtime error", iEx);
          throw;
        }
        
      }
    }

    /// <summary>
    /// Restituisce la lista dei canister gestiti da questo gruppo agitatori
    /// </summary>
    public string ManagedCanistersString
    {
      get
      {
        string Str = "";
        try
        {
          IEnumerable<ICanister> iCanisters = ManagedCanisters;
          if (iCanisters!=null)
          {
            foreach (ICanister iItem in iCanisters)
            {
              // Every number is followed by a semicolon, including the last, e.g. canisters 3 and
              // 7 give "3;7;".
              Str += string.Format("{0};", iItem.Number);
            }
          }
        }
        catch 
        {
          // Any failure while enumerating leaves the result empty rather than partial.
          Str = "";
        }
        return Str;
      }
    }

    /// <summary>
    /// Restituisce true se questo gruppo agitatori è utilizzato da almeno un canister
    /// </summary>
    public bool IsUsed
    {
      get
      {
        try
        {
          IEnumerable<ICanister> iCanisters = ManagedCanisters;
          // Returns false when ManagedCanisters is null; enumeration errors are logged and
          // rethrown.
          return iCanisters != null && iCanisters.Count() > 0;
        }
        catch (Exception iEx)
        {
          _Log.Error(@"Runtime error",iEx);
          throw;
        }
      }
    }

   /// <summary>
   /// Restituisce true se è possibile utilizzare questo gruppo di agitatori.
   /// Questo metodo viene standardmente utilizzato nelle schermate di settaggio per l'assegnazione dei gruppi
   /// </summary>
  public bool IsAvailable
  {
    get 
    {
      return _IsAvailable;
    }
    set
    {
      if (value!=_IsAvailable)
      {
        _IsAvailable=value;
        OnPropertyChanged("IsAvailable");
      }
    }
  }


  /// <summary>
  /// Unita di misura in ore minuti attiva
  /// </summary>
  public IUnit HoursMinutesUnit
  {
    get
    {
      try
      {
        // Taken from the dispenser base units on first read once a parent chain exists; stays null
        // until then, and is not refreshed if Parent changes later.
        if (_HoursMinutesUnit == null && _Parent != null && _Parent.Parent != null && _Parent.Parent.BaseUnits != null)
        {
          _HoursMinutesUnit = _Parent.Parent.BaseUnits.HoursMinutesUnit;
        }
        return _HoursMinutesUnit;
      }
      catch (Exception iEx)
      {
        velveVex.LogManager.GetLogger(GetType().Name).Error(@"Runtime error",iEx);
        throw;
      }
    }
  }

  /// <summary>
  /// Unita di misura in minuti secondi
  /// </summary>
  public IUnit MinutesSecondsUnit
  {
    get
    {
      try
      {
        if (_MinutesSecondsUnit == null && _Parent != null && _Parent.Parent != null && _Parent.Parent.BaseUnits != null)
        {
          _MinutesSecondsUnit = _Parent.Parent.BaseUnits.MinutesSecondsUnit;
        }
        return _MinutesSecondsUnit;
      }
      catch (Exception iEx)
      {
        velveVex.LogManager.GetLogger(GetType().Name).Error(@"Runtime error", iEx);
        throw;
      }
    }
  }


    /// <summary>
    /// Restituisce il codice del canale di uscita su scheda relativo ad un agitatore di gruppo
    /// </summary>
    /// <returns></returns>
    public static E_TELREVEXPhysicalOutputFlags GetBoardOutputFlag(int pIndex)
    {
      E_TELREVEXPhysicalOutputFlags Flags = E_TELREVEXPhysicalOutputFlags.OAgitationGr1;
      // Only Index modulo 3 selects the channel: Index 4 maps to OAgitationGr2. The board itself
      // is chosen by BoardIndex.
      switch ( pIndex % 3)
      {
      case 0:
        Flags = E_TELREVEXPhysicalOutputFlags.OAgitationGr1;
        break;
      case 1:
        Flags = E_TELREVEXPhysicalOutputFlags.OAgitationGr2;
        break;
      case 2:
        Flags = E_TELREVEXPhysicalOutputFlags.OAgitationGr3;
        break;

      }
      return Flags;
    }

    #region IXElementSerializableItem Members

    /// <summary>
    /// Genera un elemento XML con le impostazioni di questo agitatore
    /// </summary>
    /// <returns></returns>
    public virtual XElement ToXElement()
    {
      try
      {
        // ClassName is the element name; FromXElement accepts this element or a parent containing
        // it.
        XElement iResult = new XElement(ClassName,
            new XElement(@"BoardIndex", BoardIndex),
            new XElement(@"Index", Index),
            new XElement(@"TimeOffMsec", TimeOffMsec),
            new XElement(@"TimeOnMsec", TimeOnMsec)
            );

        return iResult;
      }
      catch (Exception iEx)
      {
        _Log.Error(@"Runtime error", iEx);
        throw;
      }
    }

    /// <summary>
    /// Scrive su questo agitatore le impostazioni di configurazione contenute in un xElement
    /// </summary>
    /// <param name="pArgs"></param>
    /// <returns></returns>
    public virtual bool FromXElement(XElement pArgs)
    {
      bool Result = false;
      try
      {
        XElement iElement = pArgs;
        // Accepts either the item element itself or a container holding one child named ClassName.
        if (!pArgs.Name.LocalName.Equals(ClassName))
        {
          iElement = pArgs.Element(ClassName);
        }
        
        // Only the timings are restored here; BoardIndex and Index are written by ToXElement but
        // kept as set by the caller. A missing element makes the int cast throw, which is logged
        // and reported as false, possibly after earlier fields were already assigned.
        TimeOffMsec = (int)iElement.Element(@"TimeOffMsec");
        TimeOnMsec = (int)iElement.Element(@"TimeOnMsec");

        Result = true;
      }
      catch (Exception iEx)
      {
        Result = false;
        _Log.Error(@"Runtime error", iEx);
      }
      return Result;
    }
    #endregion
  }
}

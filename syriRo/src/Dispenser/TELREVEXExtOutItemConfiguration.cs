using System;
using System.Xml.Linq;
using velveVex;
using hStorageManagementPCL;
using syriRo.Protocol;  


namespace syriRo.Dispenser
{
  /// <summary>
  /// Classe definente un'uscita. Le uscite possono essere cablate su relè o su schede ad alto voltaggio
  /// </summary>
  public class TELREVEXExtOutItemConfiguration : TELREVEXAgitationItemConfiguration
{
    private int _BlinkTimeOnDsec;
    private int _BlinkTimeOffDsec;

        /// <summary>
        /// COstruttore
        /// </summary>
        public TELREVEXExtOutItemConfiguration() : base() 
        {
          // Outputs start with no agitation timing, unlike agitators.
          _TimeOnMsec = 0;
          _TimeOffMsec = 0;
        }

        /// <summary>
        /// Tempo ON (in multipli di decimi di secondo) sul relè
        /// </summary>
        public int BlinkTimeOnDsec
        {
            get
            {
                return _BlinkTimeOnDsec;
            }
            set
            {
                if (_BlinkTimeOnDsec != value)
                {
                    _BlinkTimeOnDsec = value;
                    OnPropertyChanged(@"BlinkTimeOnDsec");
                    OnPropertyChanged(@"BlinkTimeOnSec");
                }
            }
        }

    /// <summary>
    /// Tempo ON in secondi
    /// </summary>
        public double BlinkTimeOnSec
        {
            get
            {
              return BlinkTimeOnDsec / 10.0;
            }
            set
            {
              // Seconds are truncated to whole tenths: 1.25 s becomes 12 ds, read back as 1.2 s.
              BlinkTimeOnDsec = (int)(value*10.0);
            }
        }

        /// <summary>
        /// Tempo OFF in multipli di decimi di secondo
        /// </summary>
        public int BlinkTimeOffDsec
        {
            get
            {
                return _BlinkTimeOffDsec;
            }
            set
            {
                if (_BlinkTimeOffDsec != value)
                {
                  _BlinkTimeOffDsec = value;
                  OnPropertyChanged(@"BlinkTimeOffDsec");
                  OnPropertyChanged(@"BlinkTimeOffSec");
                }
            }
        }

        /// <summary>
        /// Tempo OFF in secondi
        /// </summary>
        public double BlinkTimeOffSec
        {
          get
          {
            return BlinkTimeOffDsec/10.0;
          }
          set
          {
            // Same truncation as BlinkTimeOnSec: 0.37 s stores 3 ds.
            BlinkTimeOffDsec = (int)(value*10.0);
          }
        }

    /// <summary>
    /// Restituisce il codice del canale di uscita del gruppo agitatori
    /// </summary>
    public override E_TELREVEXPhysicalOutputFlags BoardOutputFlag
    {
      get
      {
        // Calls the hiding static GetBoardOutputFlag of this class, giving the output table
        // instead of the agitator one.
        return GetBoardOutputFlag(Index);
      }
    }

    /// <summary>
    /// Restituisce il codice del canale di uscita su scheda relativo ad una uscita o un nastro
    /// </summary>
    /// <param name="pIndex"></param>
    /// <returns></returns>
    public static E_TELREVEXPhysicalOutputFlags GetBoardOutputFlag(int pIndex)
    {
      // Index is used directly, not modulo: 0..5 map to the channels below, and any other value
      // falls back to OExt01.
      E_TELREVEXPhysicalOutputFlags Flags = E_TELREVEXPhysicalOutputFlags.OExt01;
      switch (pIndex)
      {
        case 0:
          Flags = E_TELREVEXPhysicalOutputFlags.OExt01;
          break;
        case 1:
          Flags = E_TELREVEXPhysicalOutputFlags.OExt02;
          break;
        case 2:
          Flags = E_TELREVEXPhysicalOutputFlags.OExt03;
          break;
        case 3:
          Flags = E_TELREVEXPhysicalOutputFlags.OElevatorCmd;
          break;
        case 4:
          Flags = E_TELREVEXPhysicalOutputFlags.OCapCmd;
          break;
        case 5:
          // Index 5 drives the same channel as the third agitation group.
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
    public override XElement ToXElement()
        {
            try
            {
                XElement iResult = new XElement(ClassName,
                    new XElement(@"BoardIndex", BoardIndex),
                    new XElement(@"Index", Index),
                    new XElement(@"TimeOffMsec", TimeOffMsec),
                    new XElement(@"TimeOnMsec", TimeOnMsec),
                    new XElement(@"BlinkTimeOffDsec", BlinkTimeOffDsec),
                    new XElement(@"BlinkTimeOnDsec", BlinkTimeOnDsec)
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
        public override bool FromXElement(XElement pArgs)
        {
            bool Result = false;
            try
            {
              XElement iElement = pArgs;
              if (!pArgs.Name.LocalName.Equals(ClassName))
              {
                iElement = pArgs.Element(ClassName);
              }

                // Unlike the base class, board and index are restored here, so all six elements
                // must be present; a missing one throws, is logged, and leaves earlier fields
                // already changed.
                BoardIndex = (int)iElement.Element(@"BoardIndex");
                Index = (int)iElement.Element(@"Index");
                TimeOffMsec = (int)iElement.Element(@"TimeOffMsec");
                TimeOnMsec = (int)iElement.Element(@"TimeOnMsec");
                BlinkTimeOffDsec = (int)iElement.Element(@"BlinkTimeOffDsec");
                BlinkTimeOnDsec = (int)iElement.Element(@"BlinkTimeOnDsec");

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

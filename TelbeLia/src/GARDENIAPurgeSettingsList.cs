/*
 * Keeps the purge settings tied to an GARDENIADispenser and admits only GARDENIAPurgeSettings,
 * rejecting other settings with InvalidCastException. Before purging, when the dispenser's board
 * is simultaneous, it renumbers the formula with board-based bookmarks and sorts it by them.
 */
namespace TelbeLia
{
  using System;
  using System.Xml.Serialization;
  using VelvoVex;

  /// <summary>
  /// Purge settings list owned by an GARDENIADispenser; only GARDENIAPurgeSettings entries are accepted.
  /// </summary>
  [Serializable]
  public class GARDENIAPurgeSettingsList : PurgeSettingsList
  {
    //Propiedades
    [XmlIgnore]
    public new GARDENIADispenser Parent
    {
      get { return (GARDENIADispenser)(_Parent); }
      set { _Parent = value; }
    }

    new public GARDENIAPurgeSettings this[int index]
    {
      get { return (GARDENIAPurgeSettings)(base[index]); }
      set { base[index] = value; }
    }
    //Constructores
    public GARDENIAPurgeSettingsList() : this((GARDENIADispenser)null)
    {
    }

    public GARDENIAPurgeSettingsList(GARDENIADispenser pParent) : base((VDispenser)pParent)
    {
    }

    public GARDENIAPurgeSettingsList(GARDENIADispenser pParent, int pNumberOfCircuits) : base((VDispenser)pParent, pNumberOfCircuits)
    {
    }

    //Metodos
    public override void Add(IPurgeSettings item)
    {
      try
      {
        // Any other IPurgeSettings, null included, fails this test and gets InvalidCastException.
        if(item is GARDENIAPurgeSettings)
          base.Add(item);
        else
          throw new InvalidCastException();
      }
      catch(Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Always throws, so a settings object typed only as PurgeSettings can never enter the list.
    /// </summary>
    public override void Add(PurgeSettings item)
    {
      throw new InvalidCastException();
    }

    public new void Add(GARDENIAPurgeSettings item)
    {
      base.Add(item);
    }

    public override void Insert(int index, IPurgeSettings item)
    {
      try
      {
        if(item is GARDENIAPurgeSettings)
          base.Insert(index, item);
        else
          throw new InvalidCastException();
      }
      catch(Exception ex)
      {
        throw ex;
      }
    }

    public override void Insert(int index, PurgeSettings item)
    {
      throw new InvalidCastException();
    }

    public new void Insert(int index, GARDENIAPurgeSettings item)
    {
      base.Insert(index, item);
    }

    public override void Add()
    {
      this.Add(new GARDENIAPurgeSettings());
    }

    protected override void OnOptimizingPurgingFormula(DispensingFormula pFormula)
    {
      // Any exception is swallowed, so a failure can leave partial bookmarks and the earlier
      // order.
      try
      {
        if (Parent != null)
        {
          // Only simultaneous boards get bookmarks and sorting; otherwise the formula keeps its
          // order.
          if(Parent.BoardVersion.IsSimultaneous == true)
          {
            int iCounter = 0;
            int iLastCircuit = 0;
            int iLastReferredOrderBookmark = 0;
            // Each run of consecutive same-circuit entries is numbered from 0, offset by 1000
            // times that circuit's board index; with board index 2, a three-entry run gets 2000,
            // 2001 and 2002.
            for(int i = 0; i < pFormula.Count; i++)
            {
              if(iLastCircuit != pFormula[i].Circuit)
              {
                iCounter = 0;
                iLastCircuit = pFormula[i].Circuit;
                iLastReferredOrderBookmark = new GARDENIABoardIndexCircuits(iLastCircuit).BoardIndex * 1000;
              }
              else
                iCounter++;
              pFormula[i].ReferredOrderBookMark = iLastReferredOrderBookmark + iCounter;
            }
            // Entries end up in ascending board index order, and within a board by their position
            // in their run.
            pFormula.Sort(DispensingFormulaComp.CompareByBookmark);
          }
        }
      }
      catch (Exception)
      {
      }
    }
  }
}

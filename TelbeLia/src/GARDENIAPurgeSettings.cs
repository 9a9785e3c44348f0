namespace TelbeLia
{
  using System;
  using VelvoVex;
  using System.Xml.Serialization;

  /// <summary>
  /// Purge settings that hold only GARDENIA step lists; the typed Add and Insert overloads keep other
  /// step list types out.
  /// </summary>
  [Serializable]
  public class GARDENIAPurgeSettings : PurgeSettings
  {
    //Propiedades
    [XmlIgnore]
    public new GARDENIAPurgeSettingsList Parent
    {
      get { return (GARDENIAPurgeSettingsList)(_Parent); }
      set { _Parent = value; }
    }

    protected override IPurgeSettings GetNewOfThis(IPurgeSettingsList pParent)
    {
      return new GARDENIAPurgeSettings((GARDENIAPurgeSettingsList)pParent);
    }

    protected override IPurgeStepList GetNewStepList() { return new GARDENIAPurgeStepList(); }
    protected override IPurgeStep GetNewStep() { return new GARDENIAPurgeStep(); }

    /// <summary>
    /// Casts each entry to GARDENIAPurgeStepList, which the Add and Insert overrides keep true.
    /// </summary>
    new public GARDENIAPurgeStepList this[int index]
    {
      get { return (GARDENIAPurgeStepList)(base[index]); }
      set { base[index] = value; }
    }
    //Constructores
    public GARDENIAPurgeSettings() : this((GARDENIAPurgeSettingsList)null)
    {
    }

    public GARDENIAPurgeSettings(GARDENIAPurgeSettingsList pParent) : base((IPurgeSettingsList)pParent)
    {
      this._Parent = pParent;
    }

    //Metodos
    public override void Add(IPurgeStepList item)
    {
      // A step list that is not an GARDENIAPurgeStepList is rejected with InvalidCastException.
      try
      {
        if(item is GARDENIAPurgeStepList)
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
    /// A plain PurgeStepList is never accepted here, whatever its content.
    /// </summary>
    public override void Add(PurgeStepList item)
    {
      throw new InvalidCastException();
    }

    public new void Add(GARDENIAPurgeStepList item)
    {
      base.Add(item);
    }

    public override void Insert(int index, IPurgeStepList item)
    {
      try
      {
        if(item is GARDENIAPurgeStepList)
          base.Insert(index, item);
        else
          throw new InvalidCastException();
      }
      catch(Exception ex)
      {
        throw ex;
      }
    }

    public override void Insert(int index, PurgeStepList item)
    {
      throw new InvalidCastException();
    }

    public new void Insert(int index, GARDENIAPurgeStepList item)
    {
      base.Insert(index, item);
    }

    /// <summary>
    /// Only fills defaults when the settings are empty; an existing list is left untouched, even if
    /// incomplete.
    /// </summary>
    public override void ValidateData()
    {
      try
      {
        if(this.Count == 0)
        {
          // Three preset levels, each with a longer time span (12, 72 and 240 hours) and stronger
          // steps: more unblock repetitions (1, 3, 5) and larger purge values.
          this.Add(new GARDENIAPurgeStepList(this, "Normal", new TimeSpan(12, 0, 0)));
          // The cast picks the IPurgeStepList constructor overload, which takes the extra trailing
          // arguments for the unblock step.
          this[0].Add(new GARDENIAPurgeStep((IPurgeStepList)this[0], "Unblock", 0.0, 0.2, 1, false, true, 14, 14));
          this[0].Add(new GARDENIAPurgeStep(this[0], "Purge", 0.5, 25.0, 1, true));

          this.Add(new GARDENIAPurgeStepList(this, "Advanced", new TimeSpan(72, 0, 0)));
          this[1].Add(new GARDENIAPurgeStep((IPurgeStepList)this[1], "Unblock", 0.0, 0.2, 3, false, true, 14, 14));
          this[1].Add(new GARDENIAPurgeStep(this[1], "Purge", 1.0, 25.0, 1, true));

          this.Add(new GARDENIAPurgeStepList(this, "Restore", new TimeSpan(240, 0, 0)));
          this[2].Add(new GARDENIAPurgeStep((IPurgeStepList)this[2], "Unblock", 0.0, 0.2, 5, false, true, 14, 14));
          this[2].Add(new GARDENIAPurgeStep(this[2], "Purge", 3.0, 50.0, 1, true));
        }
      }
      catch(Exception ex)
      {
        throw ex;
      }
    }

    public override void CloneInfoFrom(IPurgeSettings pSource)
    {
      try
      {
        // Replaces the whole content; every source entry must clone to an GARDENIAPurgeStepList or the
        // cast throws partway, leaving this list partly filled.
        this.Clear();
        for(int i = 0; i < pSource.Count; i++)
          this.Add((GARDENIAPurgeStepList)(((ICloneable)(pSource[i])).Clone()));
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}

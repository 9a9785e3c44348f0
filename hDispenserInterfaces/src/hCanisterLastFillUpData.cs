/*
 * Holds a canister's most recent fill-up record and converts it to and from XML. Each setter
 * stores a new value and raises a change notification only when the value differs. FromXElement
 * reads the record back through those setters, and ToXElement writes the same five child elements
 * under an element named ClassName.
 */
using System;
using System.Xml.Linq;

using hStorageManagementPCL;

namespace hDispenserInterfaces
{
  public class hCanisterLastFillUpData : hSynchronizableBaseItem, ICanisterLastFillUpData
  {
    #region members
    private double _AmountMl;
    private DateTime _Date = DateTime.Now;
    private string _PreviousBatch="";
    private E_CanisterFillUpType _FillUpType;
    private double _AmountMlForNextFillUp;
    #endregion

    #region public Properties
    public double AmountMl
    {
      get { return _AmountMl; }
      set
      {
        if (_AmountMl != value)
        {
          _AmountMl = value;
          OnPropertyChanged("AmountMl");
        }
      }
    }

    public DateTime Date
    {
      get { return _Date; }
      set
      {
        if (_Date != value)
        {
          _Date = value;
          OnPropertyChanged("Date");
        }
      }
    }

    public String PreviousBatch
    {
      get { return _PreviousBatch; }
      set
      {
        if (_PreviousBatch != value)
        {
          _PreviousBatch = value;
          OnPropertyChanged("PreviousBatch");
        }
      }
    }

    public E_CanisterFillUpType FillUpType
    {
      get { return _FillUpType; }
      set
      {
        if (_FillUpType != value)
        {
          _FillUpType = value;
          OnPropertyChanged("FillUpType");
        }
      }
    }

    public double AmountMlForNextFillUp
    {
      get { return _AmountMlForNextFillUp; }
      set
      {
        if (value != _AmountMlForNextFillUp)
        {
          _AmountMlForNextFillUp = value;
          OnPropertyChanged("AmountMlForNextFillUp");
        }
      }
    }


    #endregion

    #region ISynchronizableItem Members
    public bool FromXElement(XElement pArgs)
    {
      bool rRetVal = false;

      try
      {
        XElement lXE = pArgs;

        // Accepts either the record element itself or a parent that holds it as a child named
        // ClassName.
        if (!pArgs.Name.LocalName.Equals(ClassName))
          lXE = pArgs.Element(ClassName);


        // These three fields are required. A missing element makes the cast or Value throw, so the
        // outer catch returns false, and any fields already assigned keep their new values.
        AmountMl = (double)lXE.Element("AmountMl");
        Date = (DateTime)lXE.Element("Date");
        PreviousBatch = lXE.Element("PreviousBatch").Value;

        try
        {
          // If this element is absent or unparsable, the value falls back to AmountMl, so an
          // AmountMl of 250 yields 250 here.
          AmountMlForNextFillUp = (double)lXE.Element("AmountMlForNextFillUp");
        }
        catch
        {
          AmountMlForNextFillUp = AmountMl;
        }


        try
        {
          // An unknown name is logged as a warning and leaves FillUpType unchanged without failing
          // the whole read.
          FillUpType = (E_CanisterFillUpType)Enum.Parse(typeof(E_CanisterFillUpType),lXE.Element("FillUpType").Value);
        }
        catch
        {
          _Log.WarnFormat("FillUpType: {0}", lXE.Element("FillUpType").Value);
        }

        rRetVal = true;
      }



      catch (Exception lEx)
      {
        rRetVal = false;
        _Log.Error("Runtime error", lEx);
      }
      return rRetVal;
    }

    public XElement ToXElement()
    {
      XElement rXE = null;
      try
      {
        // Only Date.Date is written, so the time of day is dropped: 14:30 reads back as midnight
        // of the same day. Any exception returns null instead of a partial element.
        rXE = new XElement(ClassName,
          new XElement("AmountMl", AmountMl),
          new XElement("Date", Date.Date),
          new XElement("PreviousBatch", PreviousBatch),
          new XElement("AmountMlForNextFillUp", AmountMlForNextFillUp),
          new XElement("FillUpType", FillUpType));
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        rXE = null;
      }

      return rXE;
    }
    #endregion
  }
}

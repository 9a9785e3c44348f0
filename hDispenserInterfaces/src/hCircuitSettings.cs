/*
 * Holds one circuit's settings, raises a property-change notification for each change, and saves
 * and loads the settings as XML. Initialize must run first. It attaches the parent circuit,
 * creates the dispenser-specific part that a subclass may supply, and fixes the file name from the
 * prefix S and the current index. ToXElement writes each field as a child element and nests the
 * dispenser-specific XML inside a wrapper element. FromXElement reads the values back through the
 * property setters, so loading raises the same notifications as editing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Settings of a circuit, saved as S#.xml in the circuits settings folder.
    /// </summary>
    public class hCircuitSettings : hCircuitStorableItem, ICircuitSettings
    {
        private E_DispensingType _DispensingType;
        private int _Index;
        private int _BoardIndex;
        private int _ParentCanisterNumber;
        private bool _IsAvailable = true;
        private object _Type;
        private IXElementSerializableItem _DispenserSpecificSettings;

        public hCircuitSettings() : base() { }

        public E_DispensingType DispensingType
        {
            get { return _DispensingType; }
            set { if (value != _DispensingType) { _DispensingType = value; OnPropertyChanged("DispensingType"); } }
        }

        public int Index
        {
            get { return _Index; }
            set { if (value != _Index) { _Index = value; OnPropertyChanged("Index"); OnPropertyChanged("PumpNumber"); } }
        }

        public virtual int BoardIndex
        {
            get { return _BoardIndex; }
            set { if (value != _BoardIndex) { _BoardIndex = value; OnPropertyChanged("BoardIndex"); } }
        }

        /// <summary>
        /// Subclasses can override this; in the base, the output on the board is the circuit index
        /// itself.
        /// </summary>
        public virtual int BoardOutputIndex { get { return _Index; } }

        public int PumpIndex { get { return _Index; } }

        /// <summary>
        /// One-based: Index 0 gives pump number 1, which is also the DisplayName and the number in
        /// the file name S1.
        /// </summary>
        public int PumpNumber { get { return _Index + 1; } }

        public virtual string DisplayName { get { return PumpNumber.ToString(); } }

        public int ParentCanisterNumber
        {
            get { return _ParentCanisterNumber; }
            // IsUsed is derived from this number, so its change is raised too; zero or a negative
            // number means no canister.
            set { if (value != _ParentCanisterNumber) { _ParentCanisterNumber = value; OnPropertyChanged("ParentCanisterNumber"); OnPropertyChanged("IsUsed"); } }
        }

        /// <summary>True when a canister uses the circuit.</summary>
        public bool IsUsed { get { return _ParentCanisterNumber > 0; } }

        public bool IsAvailable
        {
            get { return _IsAvailable; }
            set { if (value != _IsAvailable) { _IsAvailable = value; OnPropertyChanged("IsAvailable"); } }
        }

        public object Type
        {
            get { return _Type; }
            set { if (value != _Type) { _Type = value; OnPropertyChanged("Type"); } }
        }

        public IXElementSerializableItem DispenserSpecificSettings
        {
            get { return _DispenserSpecificSettings; }
            set { if (value != _DispenserSpecificSettings) { _DispenserSpecificSettings = value; OnPropertyChanged("DispenserSpecificSettings"); } }
        }

        /// <summary>The dispenser specific part of the settings; none in the base.</summary>
        protected virtual IXElementSerializableItem GetDispenserSpecificSettingsNewInstance() { return null; }

        public virtual void Initialize(ICircuit pParent)
        {
            // _Parent is assigned before SetCircuitFile, which reads the dispenser from it to find
            // the folder.
            _Parent = pParent;
            _DispenserSpecificSettings = GetDispenserSpecificSettingsNewInstance();
            // The base returns no dispenser-specific part; only a part supplied by a subclass is
            // added as a child and later saved and loaded.
            if (_DispenserSpecificSettings != null)
                AddChild(_DispenserSpecificSettings);
            // The file name is fixed from the index at this call; setting Index later does not
            // rename the file.
            SetCircuitFile("S", _Index, E_StorableItemSection.Settings);
        }

        public override XElement ToXElement()
        {
            var res = new XElement(ClassName,
                new XElement("Index", _Index),
                new XElement("BoardIndex", _BoardIndex),
                new XElement("DispensingType", _DispensingType),
                new XElement("ParentCanisterNumber", _ParentCanisterNumber),
                new XElement("IsAvailable", _IsAvailable));
            // Type and the dispenser-specific part are written only when present, and FromXElement
            // keeps the current value when either element is missing.
            if (_Type != null)
                res.Add(new XElement("Type", _Type));
            if (_DispenserSpecificSettings != null)
                res.Add(new XElement("DispenserSpecificSettings", _DispenserSpecificSettings.ToXElement()));
            return res;
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool res = true;
            try
            {
                // A missing Index or BoardIndex keeps the current value, while a missing
                // ParentCanisterNumber or IsAvailable resets to 0 and true; non-numeric text makes
                // the cast throw, which the catch turns into false.
                Index = (int?)pArgs.Element("Index") ?? _Index;
                BoardIndex = (int?)pArgs.Element("BoardIndex") ?? _BoardIndex;
                // Enum.Parse expects the stored name; an unknown name throws and ends the load
                // with false, and the fields already set keep their new values.
                if (pArgs.Element("DispensingType") != null)
                    DispensingType = (E_DispensingType)Enum.Parse(typeof(E_DispensingType), pArgs.Element("DispensingType").Value);
                ParentCanisterNumber = (int?)pArgs.Element("ParentCanisterNumber") ?? 0;
                IsAvailable = (bool?)pArgs.Element("IsAvailable") ?? true;
                if (pArgs.Element("Type") != null)
                    Type = pArgs.Element("Type").Value;
                XElement xSpecific = pArgs.Element("DispenserSpecificSettings");
                if (xSpecific != null && _DispenserSpecificSettings != null)
                    res = _DispenserSpecificSettings.FromXElement(xSpecific.Elements().FirstOrDefault() ?? xSpecific);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false rather than thrown.
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }
    }
}

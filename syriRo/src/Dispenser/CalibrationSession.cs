/*
 * Holds one calibration session: its start time, its number and the ordered list of operations
 * recorded during it, and converts all three to and from XML. The constructor takes the storage
 * folder from the owning dispenser. ToXElement names the file after the session number, and
 * FromXElement rebuilds the operations by handing each child element to a fresh
 * CalibrationSessionItem. Every change to the operations list is echoed as a change of the
 * ExecutedOperations property, until Dispose detaches that handler.
 */
using velveVex;
using hStorageManagementPCL;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class CalibrationSession : hStorableBaseItem, IDisposable
    {
        private SAETPCPRev1Dispenser _DispenserParent;
        private int _SessionNumber;
        private DateTime _StartedDateTime = DateTime.MinValue;
        private ObservableCollection<CalibrationSessionItem> _ExecutedOperations = new ObservableCollection<CalibrationSessionItem>();

        /// <summary>
        /// The dispenser's CalibrationSessions must already exist, since its DirectoryPath is read
        /// here to become this session's FilePath.
        /// </summary>
        public CalibrationSession(SAETPCPRev1Dispenser pDispenserParent)
            : base()
        {
            _DispenserParent = pDispenserParent;
            FilePath = _DispenserParent.CalibrationSessions.DirectoryPath;
            // Subscribed to the collection created by the field initializer; Dispose removes this
            // subscription again.
            this.ExecutedOperations.CollectionChanged += ExecutedOperations_CollectionChanged;
        }

        public DateTime StartedDateTime
        {
            get
            {
                return _StartedDateTime;
            }
            set
            {
                if (value != _StartedDateTime)
                {
                    _StartedDateTime = value;
                    OnPropertyChanged("StartedDateTime");
                }
            }
        }
        public int SessionNumber
        {
            get
            {
                return _SessionNumber;
            }
            set
            {
                if (value != _SessionNumber)
                {
                    _SessionNumber = value;
                    OnPropertyChanged("SessionNumber");
                }
            }
        }
        public ObservableCollection<CalibrationSessionItem> ExecutedOperations
        {
            get
            {
                return _ExecutedOperations;
            }
            set
            {
                if (value != _ExecutedOperations)
                {
                    _ExecutedOperations = value;
                    OnPropertyChanged("ExecutedOperations");
                }
            }
        }

        #region XML Serialization / Deserialization

        /// <summary>
        /// Accepts either the session element itself or a parent that holds it as a child named
        /// ClassName. A missing StartedDateTime or SessionNumber makes the explicit cast throw, and
        /// the catch turns that into false. Once both are read the result is true, and an item that
        /// fails to parse only flips it to false while later items are still read.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myReturn = false;

            try
            {
                XElement myAuxXElement = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    myAuxXElement = pArgs.Element(ClassName);
                }

                this.StartedDateTime = (DateTime)myAuxXElement.Element("StartedDateTime");

                this.SessionNumber = (int)myAuxXElement.Element("SessionNumber");

                myReturn = true;

                // Clearing first makes the operations list mirror the XML rather than append to
                // entries from an earlier load; it also raises CollectionChanged.
                this.ExecutedOperations.Clear();

                XElement myOperationsSet = myAuxXElement.Element("ExecutedOperations");
                if (myOperationsSet != null)
                {
                    foreach (XElement myOperation in myOperationsSet.Elements())
                    {
                        // The item is added before it parses, so a failing item stays in the list
                        // in whatever state its own FromXElement left it.
                        this.ExecutedOperations.Add(new CalibrationSessionItem());
                        if (this.ExecutedOperations.Last().FromXElement(myOperation) == false)
                        {
                            myReturn = false;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                myReturn = false;
            }

            return myReturn;
        }

        public override XElement ToXElement()
        {
            XElement myReturn = null;

            try
            {
                // Names the file after the session number, so session 4 is written as 4.xml;
                // SessionNumber must be set before serializing.
                this.FileName = String.Format("{0}.xml", (object)this.SessionNumber);

                myReturn = new XElement(ClassName,
                    new XElement("StartedDateTime", StartedDateTime),
                    new XElement("SessionNumber", SessionNumber)
                    );

                if ((this.ExecutedOperations != null) && (this.ExecutedOperations.Count > 0))
                {
                    myReturn.Add(new XElement("ExecutedOperations",
                        this.ExecutedOperations.Select(myOperation => myOperation.ToXElement()))
                        );
                }
                else
                {
                    // An empty session still writes an empty ExecutedOperations element, which
                    // FromXElement reads back as zero items.
                    myReturn.Add(new XElement("ExecutedOperations", ""));
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                myReturn = null;
            }

            return myReturn;
        }


        #endregion

        #region OberservableCollection

        /// <summary>
        /// Any add, remove or clear in the operations list is reported as a change of the whole
        /// ExecutedOperations property, so listeners bound to the property also see item-level
        /// changes.
        /// </summary>
        private void ExecutedOperations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged("ExecutedOperations");
            }
            catch (Exception)
            {

            }
        }


        #endregion

 
        public void Dispose()
        {
            try
            {
                if (this.ExecutedOperations != null)
                {
                    this.ExecutedOperations.CollectionChanged -= ExecutedOperations_CollectionChanged;
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
            }
        }
    }
}

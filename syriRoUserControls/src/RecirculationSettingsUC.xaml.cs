/*
 * A user control that rebuilds the value bindings of its thirteen gv controls on demand and logs
 * any failure. The constructor creates the logger, and ReCreateBindings uses it. PropertyChanged
 * is raised only through the private OnPropertyChanged.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using velveVex;

namespace syriRo.UserControls
{
    public partial class RecirculationSettingsUC : UserControl, INotifyPropertyChanged
    {
        ILog _Log;

        public RecirculationSettingsUC()
        {
            InitializeComponent();
            // GetType().Name is the runtime type's name, so a derived class would log under its
            // own name.
            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        public void ReCreateBindings()
        {
            // One try covers every call. If one throws, the calls after it are skipped and the
            // error is logged rather than propagated.
            try
            {
                gvDispTh.ReCreateValueBinding();
                gvFullSepTime.ReCreateValueBinding();
                gvLowCycleAmount.ReCreateValueBinding();
                gvLowSpeedPerc.ReCreateValueBinding();
                gvLowSpeedRpm.ReCreateValueBinding();
                gvLowTh.ReCreateValueBinding();
                gvMinRecAmount.ReCreateValueBinding();
                gvPipeCapacity.ReCreateValueBinding();
                gvPurgeTh.ReCreateValueBinding();
                gvSpeedPerc.ReCreateValueBinding();
                gvSpeedRpm.ReCreateValueBinding();
                gvWaitMovement.ReCreateValueBinding();
                gvWaitRecirculation.ReCreateValueBinding();
            }
            catch(Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Being private, only this class can raise PropertyChanged. Nothing happens when no
        /// handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
    }
}

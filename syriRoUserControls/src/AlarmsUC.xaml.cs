namespace syriRo.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using velveVex;
    using System.ComponentModel;
    using syriRo.ViewModels;
    using hDispenserInterfaces;

    /// <summary>
    /// Interaction logic for AlarmsUC.xaml
    /// </summary>
    public partial class AlarmsUC : UserControl, INotifyPropertyChanged
    {

        #region Variables

        private ILog _Log;
        /// <summary>
        /// A snapshot of the manager's alarms that the grid binds to; it is replaced, never edited.
        /// </summary>
        private List<IAlarmEvent> _AlarmEvents;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsUC" /> class.
        /// </summary>
        public AlarmsUC()
        {
            // In the designer the constructor returns before InitializeComponent, so the designer
            // shows no content and _Log stays null.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);

            // Subscribed before InitializeComponent so no data context change is missed.
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(AlarmsUC_DataContextChanged);
            InitializeComponent();
            // The grid binds to this control, so {Binding AlarmEvents} resolves to the property
            // below. The control's own DataContext holds the view model.
            dgAlarms.DataContext = this;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the alarm events.
        /// </summary>
        /// <value>
        /// The alarm events.
        /// </value>
        public List<IAlarmEvent> AlarmEvents
        {
            get { return _AlarmEvents; }
            set
            {
                // Compares references. Every sync builds a new list, so each change raises the
                // notification and the grid rebinds the whole list.
                if (_AlarmEvents != value)
                {
                    _AlarmEvents = value;
                    this.OnPropertyChanged("AlarmEvents");
                }
            }
        }

        #endregion

        #region User Control Events
        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        #endregion

        #region Events

        /// <summary>
        /// Handles the DataContextChanged event of the AlarmsUC control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        void AlarmsUC_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.DataContext is TELREVEXAlarmsVM)
                {
                    ((INotifyCollectionChanged)(this.DataContext as TELREVEXAlarmsVM).Manager.AlarmEvents).CollectionChanged += new NotifyCollectionChangedEventHandler(AlarmEvents_CollectionChanged);
                    // Takes an initial snapshot at once, on the grid's thread.
                    try { this.dgAlarms.Dispatcher.Invoke(this.SynchronizeEvents); }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the AlarmEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        void AlarmEvents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The collection may change on another thread. Invoke marshals to the grid's
                // dispatcher and blocks the caller until the snapshot is taken.
                this.dgAlarms.Dispatcher.Invoke(this.SynchronizeEvents);
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Synchronizes the events.
        /// </summary>
        private void SynchronizeEvents()
        {
            try
            {
                // Copies the live collection so the grid never enumerates the manager's list while
                // it changes. This throws if the data context is not a TELREVEXAlarmsVM; the
                // exception is rethrown to the caller.
                this.AlarmEvents = new List<IAlarmEvent>((this.DataContext as TELREVEXAlarmsVM).Manager.AlarmEvents);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region INotifyPropertyChanged members


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="pPropertyName">Name of the p property.</param>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion
    }
}

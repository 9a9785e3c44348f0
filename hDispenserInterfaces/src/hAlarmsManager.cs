using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// The dispenser's alarms (BaseAlarms) and the list of their events: an alarm that goes on
    /// adds an event, one that goes off moves its last event on, and the operator recognizes them.
    /// </summary>
    public class hAlarmsManager : IAlarmsManager
    {
        private ILog _Log;
        private IDispenser _Parent;
        private hAlarmList _BaseAlarms = new hAlarmList();
        private hAlarmEventList _AlarmEvents = new hAlarmEventList();
        private SynchronizationContext _SynchronizationContext;

        public hAlarmsManager(IDispenser pParent)
        {
            _Log = LogManager.GetLogger(GetType().Name);
            _Parent = pParent;
            _BaseAlarms.CollectionChanged += BaseAlarms_CollectionChanged;
        }

        public IDispenser Parent { get { return _Parent; } }

        public IAlarmList BaseAlarms { get { return _BaseAlarms; } }

        public IAlarmEventList AlarmEvents { get { return _AlarmEvents; } }

        /// <summary>
        /// Where event list changes are made (the UI thread's context); null changes them on the
        /// caller's thread.
        /// </summary>
        public void SetSynchronizationContext(SynchronizationContext pContext)
        {
            _SynchronizationContext = pContext;
        }

        public Task RecognizeAlarmEventsAsync() { return Task.Run(() => RecognizeAlarmEvents()); }

        public void RecognizeAlarmEvents() { Run(() => _AlarmEvents.RecognizeAll()); }

        public Task ResetAlarmEventsAsync() { return Task.Run(() => ResetAlarmEvents()); }

        /// <summary>
        /// Switches the volatile alarms off and drops the events that are recognized and off.
        /// </summary>
        public void ResetAlarmEvents()
        {
            _BaseAlarms.ResetVolatileItems();
            Run(() => _AlarmEvents.RemoveRecognizedOffItems());
        }

        public void ClearAlarmEvents() { Run(() => _AlarmEvents.Clear()); }

        /// <summary>
        /// Starts the event list again from the alarms that are on now.
        /// </summary>
        public void InitializeAlarmEvents()
        {
            Run(() =>
            {
                _AlarmEvents.Clear();
                foreach (IAlarm myAlarm in _BaseAlarms.Where(item => item.IsOn && item.RaiseAlarmEventOnChanges))
                    _AlarmEvents.ManageBaseAlarmIsOnChanged(myAlarm);
            });
        }

        private void BaseAlarms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (IAlarm myAlarm in e.OldItems)
                    myAlarm.IsOnChanged -= BaseAlarm_IsOnChanged;
            if (e.NewItems != null)
                foreach (IAlarm myAlarm in e.NewItems)
                    myAlarm.IsOnChanged += BaseAlarm_IsOnChanged;
        }

        private void BaseAlarm_IsOnChanged(object sender, EventArgs e)
        {
            try
            {
                IAlarm myAlarm = (IAlarm)sender;
                if (myAlarm.RaiseAlarmEventOnChanges)
                    Run(() => _AlarmEvents.ManageBaseAlarmIsOnChanged(myAlarm));
                OnPropertyChanged("AlarmEvents");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void Run(Action pAction)
        {
            if (_SynchronizationContext != null && SynchronizationContext.Current != _SynchronizationContext)
                _SynchronizationContext.Send(state => pAction(), null);
            else
                pAction();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }

    /// <summary>
    /// The events of the alarms, newest first.
    /// </summary>
    public class hAlarmEventList : ObservableCollection<IAlarmEvent>, IAlarmEventList
    {
        /// <summary>
        /// An alarm going on adds an event; going off moves its last event on (to waiting for
        /// recognition, or off if already recognized).
        /// </summary>
        public void ManageBaseAlarmIsOnChanged(IAlarm pBaseAlarm)
        {
            IAlarmEvent myLast = this.FirstOrDefault(item => item.BaseAlarm == pBaseAlarm && item.IsLastEventForThisAlarm);
            if (pBaseAlarm.IsOn)
            {
                if (myLast == null || !myLast.IsOn)
                {
                    if (myLast != null)
                        myLast.IsLastEventForThisAlarm = false;
                    Insert(0, pBaseAlarm.CreateAlarmEvent());
                    OnPropertyChanged(new PropertyChangedEventArgs("HasBlockingAlarmsOn"));
                }
            }
            else if (myLast != null)
            {
                myLast.IsOn = false;
                OnPropertyChanged(new PropertyChangedEventArgs("HasBlockingAlarmsOn"));
            }
        }

        public void RecognizeAll()
        {
            foreach (IAlarmEvent myEvent in this.ToList())
                myEvent.Recognize();
            OnPropertyChanged(new PropertyChangedEventArgs("HasBlockingAlarmsOn"));
        }

        public void RemoveRecognizedOffItems()
        {
            foreach (IAlarmEvent myEvent in this.Where(item => item.Status == E_AlarmStatus.Off).ToList())
                Remove(myEvent);
        }

        public bool HasBlockingAlarmsOn
        {
            get { return this.Any(item => item.IsOn && item.IsBlocking); }
        }
    }
}

using velveVex;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Alarm collection that raises change notifications; every item is expected to also implement
    /// IBaseAlarm.
    /// </summary>
    public class hAlarmList : ObservableCollection<IAlarm>, IAlarmList
    {
        private ILog _Log;

        public hAlarmList()
            : base()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public void ResetVolatileItems()
        {
            try
            {
                // A null item throws; the error is logged and rethrown, and alarms already
                // switched off stay off.
                foreach (var myBaseAlm in this.Where(myBaseAlm => (myBaseAlm as IBaseAlarm).SourceType == E_AlarmSourceType.Volatile))
                    (myBaseAlm as IBaseAlarm).IsOn = false;
            }
            catch (Exception _Exception)
            {
                _Log.Error("Runtime error", _Exception);
                throw;
            }
        }
    }
}

/*
 * One row of the alarm grid, in one of two forms. A PLC alarm row is built by the constructor that
 * takes an index, and its code, description and comment default to empty strings. A canister level
 * row is built by the constructors that take an E_CanisterLevelStatus and also record a dispenser
 * index. The row is stamped with the creation time, and AlarmManagerBaseClass adds it to, edits it
 * in and removes it from its GridItems list.
 */
using System;
using hDispenserInterfaces;


namespace VelvoVex
{
    [Serializable()]
    public class AlarmGridItem : System.ICloneable
    {
        E_AlarmGridItemType _ItemType;

        E_CanisterLevelStatus _CanisterLevelStatus;
        int _DispenserIndex;

        E_AlarmGridItemIcon _Icon;

        /// <summary>
        /// Set once when the row is created; nothing in the class updates it afterwards.
        /// </summary>
        DateTime _Time = DateTime.Now;
        string _Code = ""; int _AlarmID = -1; string _Description = ""; E_AlarmStatus _Status = E_AlarmStatus.On; string _Comment = "";

        /// <summary>
        /// Leaves ItemType at its enum default value, and RecognizeAlarms does not acknowledge rows
        /// of that type.
        /// </summary>
        public AlarmGridItem()
        { }

        public AlarmGridItem(int pEnumIndex, E_AlarmStatus pStatus)
            : this(pEnumIndex, "", "", pStatus, "")
        { }

        public AlarmGridItem(int pEnumIndex, string pCode, string pDescription, E_AlarmStatus pStatus)
            : this(pEnumIndex, pCode, pDescription, pStatus, "")
        { }

        public AlarmGridItem(int pEnumIndex, string pCode, E_AlarmStatus pStatus)
            : this(pEnumIndex, pCode, "", pStatus, "")
        { }

        /// <summary>
        /// Every index-based constructor ends here, so each of them marks the row PLCAlarm with
        /// DispenserIndex 0 unless a caller changes it later.
        /// </summary>
        public AlarmGridItem(int pEnumIndex, string pCode, string pDescription, E_AlarmStatus pStatus, string pComment)
        {
            _AlarmID = pEnumIndex;
            _Code = pCode;
            _Description = pDescription;
            _Status = pStatus;
            _Comment = pComment;

            _ItemType = E_AlarmGridItemType.PLCAlarm;
        }


        /// <summary>
        /// Files the canister row under dispenser 0.
        /// </summary>
        public AlarmGridItem(E_CanisterLevelStatus pCanisterLevelStatus, int pAlarmID, string pCode, string pDescription, E_AlarmStatus pStatus)
            : this(pCanisterLevelStatus, pAlarmID, pCode, pDescription, pStatus, 0)
        { }

        /// <summary>
        /// The canister form leaves Comment empty and stores the canister's position in AlarmID.
        /// </summary>
        public AlarmGridItem(E_CanisterLevelStatus pCanisterLevelStatus, int pAlarmID, string pCode, string pDescription, E_AlarmStatus pStatus, int pDispenserIndex)
        {
            _ItemType = E_AlarmGridItemType.CanisterStatusAlarm;

            _CanisterLevelStatus = pCanisterLevelStatus;
            _AlarmID = pAlarmID;
            _Code = pCode;
            _Description = pDescription;
            _Status = pStatus;
            _DispenserIndex = pDispenserIndex;
        }

        /// <summary>
        /// True for On and OnRecognized, false for Off and ResettedNotRecognized, as decided by
        /// AlarmManagerBaseClass.IsFlagOn.
        /// </summary>
        public bool IsOn
        {
            get
            {
                try
                {
                    return (AlarmManagerBaseClass.IsFlagOn(_Status));
                }
                catch (Exception ex) { throw (ex); }
            }
        }

        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public string Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        /// <summary>
        /// EnumIndex and AlarmID read and write the same field, so setting one changes the other.
        /// </summary>
        public int EnumIndex
        {
            get { return _AlarmID; }
            set { _AlarmID = value; }
        }

        public int AlarmID
        {
            get { return _AlarmID; }
            set { _AlarmID = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public E_AlarmStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        public E_AlarmGridItemType ItemType
        {
            get { return _ItemType; }
            set { _ItemType = value; }
        }

        public E_CanisterLevelStatus CanisterLevelStatus
        {
            get { return _CanisterLevelStatus; }
            set { _CanisterLevelStatus = value; }
        }

        public int DispenserIndex
        {
            get { return _DispenserIndex; }
            set { _DispenserIndex = value; }
        }

        public E_AlarmGridItemIcon Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        /// <summary>
        /// Returns a shallow copy made with MemberwiseClone. The fields are strings, numbers, enums
        /// and a DateTime, so changing a property on the copy leaves the original row as it was.
        /// </summary>
        public object Clone()
        {
            try
            {
                return (this.MemberwiseClone());
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}

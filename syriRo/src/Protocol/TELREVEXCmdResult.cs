/*
 * Holds a command's outcome for one board or, when the board index is negative, acts as a
 * broadcast parent over one child result per board, each child a clone of this object. With
 * children, ErrorCode reports the child code with the highest integer value and LastSync reports
 * the earliest child time, so a single board can decide the aggregate. Setting LastSync also
 * pushes the value down to the children. PrepareChilds builds and numbers the children before a
 * broadcast.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXCmdResult : hStorageManagementPCL.AbstractWithChildsClass<ISAETCmdResult>, ISAETCmdResult
    {
        #region Constructors

        public TELREVEXCmdResult() : base()
        {

            ResetChilds();
        }
        #endregion Constructors

        
        #region Protected Fields

        protected bool _InDemoMode = false;
        /// <summary>
        /// A result never given a code reads as failed, because CmdExecuted is true only for Ok.
        /// </summary>
        protected E_TelrevexSTMErrorCodes _ErrorCode = E_TelrevexSTMErrorCodes.GenericError;
        /// <summary>
        /// -1 marks a broadcast result; IsBroadcast and HasChilds both test for a negative index.
        /// </summary>
        protected int _BoardIndex = -1;
        protected DateTime _LastSync = DateTime.MinValue;
        #endregion Protected Fields


        #region Public Properties

        /// <summary>
        /// The setter discards its value, so success is signalled only by setting ErrorCode to Ok.
        /// </summary>
        public virtual bool CmdExecuted
        {
            get {
                return (this.ErrorCode.Equals(E_TelrevexSTMErrorCodes.Ok));
            }
            set {
                
            }
        }
        
        
        
        public virtual int BoardIndex
        {
            get {
                return _BoardIndex;
            }
            set {
                if (_BoardIndex != value)
                {
                    _BoardIndex = value;
                    OnPropertyChanged("BoardIndex");
                }
            }
        }
        
        
        
        public virtual E_TelrevexSTMErrorCodes ErrorCode
        {
            get {
                // With children, the own _ErrorCode is ignored; e.g. child codes with values 0 and
                // 3 give the code with value 3. The setter still changes only the own field.
                if (HasChilds)
                {
                    //NOT (Is) OK = #000
                    return (E_TelrevexSTMErrorCodes) _Childs.Max((myItem) => ((int)myItem.ErrorCode));
                }
                else
                    return _ErrorCode;
            }
            set {
                if (_ErrorCode != value)
                {
                    _ErrorCode = value;
                    OnPropertyChanged("ErrorCode");
                }
            }
        }
        
        
        
        public virtual bool InDemoMode
        {
            get {
                return _InDemoMode;
            }
            set {
                if (_InDemoMode != value)
                {
                    _InDemoMode = value;
                    OnPropertyChanged("InDemoMode");
                }
            }
        }


        #region BoardIndex Implementation
        public bool IsBroadcast
        {
            get
            {
                return (BoardIndex < 0);
            }
        }
        #endregion BoardIndex Implementation
        

        
        public virtual DateTime LastSync
        {
            get {
                if (HasChilds)
                {
                    // The parent is only as recent as its oldest child: child times t1 earlier
                    // than t2 give t1.
                    return _Childs.Min((myItem) => myItem.LastSync);
                }
                else
                    return _LastSync;
            }
            set {
                // The check compares against the own field, so when that already equals value the
                // children are not updated, even if their times differ.
                if (_LastSync != value)
                {
                    _LastSync = value;
                    if (HasChilds)
                    {
                        foreach (var v in Childs)
                            v.LastSync = value;
                    }
                    OnPropertyChanged("LastSync");
                }
            }
        }
        
        
        
        public override bool HasChilds
        {
            get {
                // A result with an index of zero or more ignores any child list, which lets each
                // child report its own code and sync time.
                return ((_BoardIndex < 0) && (base.HasChilds));
            }
        }
        #endregion Public Properties
        #region Public Methods

        #region Prepare Childs instances
        /// <summary>
        /// Trims surplus children from the end, appends clones for missing positions, then
        /// renumbers all children 0..pCount-1; e.g. 3 children and pCount 5 adds clones for 3 and
        /// 4. When the count already matches, nothing is renumbered.
        /// </summary>
        public virtual void PrepareChilds(int pCount)
        {
            if ((_Childs == null) || (!_Childs.Count.Equals(pCount)))
            {
                if (_Childs == null)
                    ResetChilds();

                while (_Childs.Count > pCount)
                    _Childs.RemoveAt(pCount);

                for (int i = 0; i < pCount; i++)
                {
                    if (i >= _Childs.Count)
                        _Childs.Add(GetNewInstance(i));
                    _Childs.ElementAt(i).BoardIndex = i;
                }
            }
        }

        public virtual ISAETCmdResult GetNewInstance(int pBoardIndex)
        {
            // MemberwiseClone is shallow, so the clone starts with the parent's code, sync time
            // and child list reference before ResetChilds is called on it.
            ISAETCmdResult returnValue = (ISAETCmdResult)Clone();
            returnValue.BoardIndex = pBoardIndex;
            ((TELREVEXCmdResult)returnValue).ResetChilds();
            return returnValue;
        }
        #endregion Prepare Childs instances

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
        #endregion Public Methods
    }
}

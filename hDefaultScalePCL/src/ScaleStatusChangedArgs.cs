/*
 * Carries a scale status for the status-changed event. Built without an argument, it starts as
 * CommunicationTimeOut, so it reports an error until a status is set.
 */
using System.Resources;

namespace hDefaultScalePCL
{
    public class ScaleStatusChangedArgs
    {
        E_ScaleStatus _Status = E_ScaleStatus.CommunicationTimeOut;

#region Constructors

        public ScaleStatusChangedArgs()
        {
        }

        public ScaleStatusChangedArgs(E_ScaleStatus pErrorCode)
        {
            this._Status = pErrorCode;
        }

#endregion

#region Properties
        public E_ScaleStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public bool IsInError
        {
            // Because the aliases share values, COMunication_Error and Data_Error also count as
            // errors, while Unknown does not.
            get { return ((_Status == E_ScaleStatus.CommunicationTimeOut) || (_Status == E_ScaleStatus.DataError)); }
        }


#endregion

    }
}

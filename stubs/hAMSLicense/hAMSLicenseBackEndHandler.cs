// STAND-IN for the AMS online licence service and its client library (hAMSLicense), which are
// not part of this project. It ALWAYS REFUSES: every licence request is stored as failed and
// no activation code is ever handed out. Sign-in is a plain stand-in that lets the code run: a
// non-empty user name and password sign in. Only the members the licence classes call exist.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using hAMSLicenseDataModel;

namespace hAMSLicense
{
    /// <summary>Status answered for a request; the values are those of E_PendingRequestStatus.</summary>
    public enum E_RequestStatus
    {
        Accepted = E_PendingRequestStatus.ActivationCreated,
        Failed = E_PendingRequestStatus.ActivationFailed,
        Accepted_AutoGenerate = E_PendingRequestStatus.TemporaryActivationCreated
    }

    public class PendingRequestStatusResult
    {
        public int requestStatus = (int)E_RequestStatus.Failed;
        public string activationCode = "";
    }

    public class LoginResult
    {
        public string loginId = "";
    }

    public class hAMSLicenseBackEndHandler
    {
        public enum enAuthType { atDESKTOP }

        // The "server" side: requests received, by id, shared by every handler of the process.
        private static readonly Dictionary<string, PendingRequest> _Requests = new Dictionary<string, PendingRequest>();

        private string _XmlSavePath = "";

        public hAMSLicenseBackEndHandler(int pSwId, bool pDesktop)
        {
            swId = pSwId;
            LoginResult = new LoginResult();
        }

        public int swId { get; set; }
        public LoginResult LoginResult { get; private set; }
        public User CurrentUser { get; private set; }
        public bool IsLogedIn { get { return CurrentUser != null; } }
        public string XmlSavePath { get { return _XmlSavePath; } }

        public void SetXmlSavePath(string pPath)
        {
            _XmlSavePath = pPath ?? "";
        }

        public Task<bool> Authenticate(string pUserName, string pPassword, int pAuthType)
        {
            CurrentUser = null;
            LoginResult = new LoginResult();
            if (!string.IsNullOrEmpty(pUserName) && !string.IsNullOrEmpty(pPassword))
            {
                LoginResult.loginId = Guid.NewGuid().ToString();
                CurrentUser = new User { Id = LoginResult.loginId, EMailAddress = pUserName };
            }
            return Task.FromResult(IsLogedIn);
        }

        /// <summary>Stores the request as refused (ActivationFailed) and answers false.</summary>
        public Task<bool> CreateRequest(PendingRequest pRequest)
        {
            lock (_Requests)
            {
                if (IsLogedIn && pRequest != null && !string.IsNullOrEmpty(pRequest.Id))
                {
                    _Requests[pRequest.Id] = new PendingRequest
                    {
                        Id = pRequest.Id, UserId = pRequest.UserId, SwId = pRequest.SwId,
                        RequestCode = pRequest.RequestCode, RequestType = pRequest.RequestType,
                        RequestStatus = (int)E_PendingRequestStatus.ActivationFailed,
                        RequestStatusNotes = "Refused"
                    };
                }
            }
            return Task.FromResult(false);
        }

        /// <summary>The stored request's status when id and request code match, else Failed; never a code.</summary>
        public Task<PendingRequestStatusResult> CheckRequestStatus(string pRequestCode, string pId)
        {
            PendingRequestStatusResult _result = new PendingRequestStatusResult();
            lock (_Requests)
            {
                PendingRequest _stored;
                if (pId != null && _Requests.TryGetValue(pId, out _stored) && _stored.RequestCode == pRequestCode)
                {
                    _result.requestStatus = _stored.RequestStatus;
                }
            }
            return Task.FromResult(_result);
        }
    }
}

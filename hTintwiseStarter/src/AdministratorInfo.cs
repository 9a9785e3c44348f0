using System.Security.Principal;

namespace hTintwiseStarter
{
    /// <summary>
    /// Whether the current user runs with administrator rights.
    /// </summary>
    public class AdministratorInfo
    {
        public bool IsAdmin
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }
    }
}

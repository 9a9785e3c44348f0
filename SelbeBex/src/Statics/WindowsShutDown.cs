using System;
using System.Runtime.InteropServices;

namespace SelbeBex.Statics 
{
    /// <summary>
    /// Class WindowsShutDown, containing we own shutdown functions
    /// </summary>
    public static class WindowsShutDown 
    {
        #region Private members

        /// <summary>
        /// Ends the Windows using specified DLL (memory leak has not been tested for this DLL).
        /// </summary>
        /// <param name="uFlags">The u flags.</param>
        /// <param name="dwReserved">The dw reserved.</param>
        [DllImport("user32", EntryPoint = "ExitWindowsEx", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int _ExitWindowsEx(int uFlags, int dwReserved);

        /// <summary>
        /// Get the current process handle through unmanaged functions.
        /// <para>
        /// This function is not fully tested at all <code>WindowsShutDown.ExitWindows</code> does not work for WinNT,Win2000,WinXP and later implementations
        /// </para>
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int _GetCurrentProcess();

        /// <summary>
        /// Open the current process
        /// </summary>
        /// <param name="ProcessHandle">The id of the process handle.</param>
        /// <param name="DesiredAccess">The desired access.</param>
        /// <param name="TokenHandle">The reference to the integer knowing the access type to process.</param>
        /// <returns>True, if function succeded, false otherwise (this funcion uses non managed code)</returns>
        [DllImport("advapi32", EntryPoint = "OpenProcessToken", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int _OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        /// <summary>
        /// Get the privilege value.
        /// </summary>
        /// <param name="lpSystemName">Name of the lp system.</param>
        /// <param name="lpName">Name of the privelege</param>
        /// <param name="lpLuid">The reference to privilege temporal object</param>
        /// <returns>True, if function succeded, false otherwise (this funcion uses non managed code)</returns>
        [DllImport("advapi32", EntryPoint = "LookupPrivilegeValueA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int _LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

        /// <summary>
        /// Adjust the token priviliges.
        /// </summary>
        /// <param name="TokenHandle">The token handle.</param>
        /// <param name="DisableAllPrivileges">if set to <c>true</c> [disable all privileges].</param>
        /// <param name="NewState">New state.</param>
        /// <param name="BufferLength">The buffer length.</param>
        /// <param name="PreviousState">State of the previous token</param>
        /// <param name="ReturnLength">Length of the return.</param>
        /// <returns>True, if function succeded, false otherwise (this funcion uses non managed code)</returns>
        [DllImport("advapi32", EntryPoint = "AdjustTokenPrivileges", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int _AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        /// <summary>
        /// Sets the privileges.
        /// </summary>
        /// <returns>True, if function succeded, false otherwise (this funcion uses non managed code)</returns>
        private static bool _SetPrivileges()
        {
            try
            {
                int iResult = 0;
                LUID lpLuid = new LUID();
                TOKEN_PRIVILEGES NewState = new TOKEN_PRIVILEGES();
                TOKEN_PRIVILEGES NewStatePrev = new TOKEN_PRIVILEGES();
                int lRetTokenLenPrev = 0;

                IntPtr hToken = IntPtr.Zero;
                // The token needs adjust rights to enable the privilege and query rights alongside
                // them.
                int iAccess = TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY;

                iResult = _OpenProcessToken(new IntPtr(_GetCurrentProcess()), iAccess, ref hToken);
                if (iResult != 0)
                {
                    //Obtain the priviliges code 
                    iResult = _LookupPrivilegeValue("", SE_SHUTDOWN_NAME, ref lpLuid);

                    //Obtain the shut down possibilities
                    if (iResult != 0)
                    {
                        // A single entry with the shutdown LUID is marked enabled.
                        NewState.PrivilegeCount = 1;
                        NewState.TheLuid = lpLuid;
                        NewState.Attributes = SE_PRIVILEGE_ENABLED;
                    }
                    // Called even when the lookup failed, in which case NewState is still zeroed.
                    // The success flag therefore reflects only this call.
                    iResult = _AdjustTokenPrivileges(hToken, false, ref NewState, 0, IntPtr.Zero, IntPtr.Zero);
                }
                return (iResult != 0);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Windows flags definition

        /// <summary>
        /// Enum E_ExitWindowsFlags, in order to shut down Windows
        /// </summary>
        private enum E_ExitWindowsFlags : int
        {
            /// <summary>
            /// These are the ExitWindowsEx flag values combined as a bitmask: EW_LOGOFF is 0, so
            /// logoff is just the EW_FORCE bit.
            /// </summary>
            EW_LOGOFF = 0,
            EW_SHUTDOWN = 1,
            EW_REBOOT = 2,
            EW_FORCE = 4,
            EW_POWEROFF = 8
        }
        #endregion

        #region Public members

        /// <summary>
        /// Enum E_ShutDownOperation, Types of shut down operations
        /// </summary>
        public enum E_ShutDownOperation
        { 
            LogOff = 0,
            ShutDown = 1,
            Reboot = 2,
            PowerOff = 3
        }

        /// <summary>
        /// Exits the windows.
        /// </summary>
        /// <param name="pOperation">The Operation to perform (ShutDown,Reboot,Poweroff,etc.)</param>
        /// <returns>True, if function succeded, false otherwise.</returns>
        public static bool ExitWindows(E_ShutDownOperation pOperation)
        {
            try
            {
                bool result = false;
                bool needed_priviliges = false;
                int flags = 0;
                
                switch (pOperation)
                {
                    case E_ShutDownOperation.LogOff:
                        {
                            flags = (int)E_ExitWindowsFlags.EW_LOGOFF | (int)E_ExitWindowsFlags.EW_FORCE;
                            // Marking logoff as already allowed skips the privilege step, since
                            // logging off needs no shutdown privilege.
                            needed_priviliges = true;
                            break;
                        }
                    case E_ShutDownOperation.ShutDown:
                        {
                            flags = (int)E_ExitWindowsFlags.EW_SHUTDOWN | (int)E_ExitWindowsFlags.EW_FORCE;
                            needed_priviliges = false;
                            break;
                        }
                    case E_ShutDownOperation.Reboot:
                        {
                            // The combined mask is 1|2|4 = 7.
                            flags = (int)E_ExitWindowsFlags.EW_SHUTDOWN | (int)E_ExitWindowsFlags.EW_REBOOT | (int)E_ExitWindowsFlags.EW_FORCE;
                            needed_priviliges = false;
                            break;
                        }
                    case E_ShutDownOperation.PowerOff:
                        {
                            flags = (int)E_ExitWindowsFlags.EW_POWEROFF | (int)E_ExitWindowsFlags.EW_FORCE;
                            needed_priviliges = false;
                            break;
                        }
                }
               
                //Evaluate the privileges (only for WNT,WXP,W2000)
                if (!needed_priviliges)
                {
                    // For shutdown, reboot and power-off, the API is called only if enabling
                    // SeShutdownPrivilege reported success.
                    needed_priviliges = (_SetPrivileges());
                }
                
                if (needed_priviliges)
                {
                    // The reason argument, 0xffff, is passed as is.
                    result = (_ExitWindowsEx(flags, 0xffff) != 0);
                }
                return result;
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }
       
        /// <summary>
        /// Performs a shutdown operation.
        /// </summary>
        /// <returns>True, if function succeded, false otherwise.</returns>
        public static bool ShutDown()
        {
            try
            {
                return (WindowsShutDown.ExitWindows(E_ShutDownOperation.ShutDown));
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Performs a reboot operation.
        /// </summary>
        /// <returns>True, if function succeded, false otherwise.</returns>
        public static bool Reboot()
        {
            try
            {
                return (WindowsShutDown.ExitWindows(E_ShutDownOperation.Reboot));
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Access Privileges

        /// <summary>
        /// Constant TOKEN_ADJUST_PRIVILEGES(int), memory position
        /// </summary>
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;

        /// <summary>
        /// Constant TOKEN_QUERY(int), memory position
        /// </summary>
        private const int TOKEN_QUERY = 0x00000008;

        /// <summary>
        /// Constant SE_SHUTDOWN_NAME(string), memory position
        /// </summary>
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Constant SE_PRIVILEGE_ENABLED(int), memory position
        /// </summary>
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        #endregion

        #region Private non managed structures

        /// <summary>
        /// Struct LUID, it encapsules a luid data type for shut down priviliges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Pack = 1)]
        private struct LUID  
        {
            /// <summary>
            /// The high half is still marshalled, so the struct stays 8 bytes.
            /// </summary>
            int UsedPart;  // Least significant 32 bits of luid
            int IgnoredForNowHigh32BitPart;  // Most significant 32 bits of luid
        }

        /// <summary>
        /// Struct TOKEN_PRIVILEGES, it encapsules the token priviliges structure used in unmanaged
        /// functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Pack = 1)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public LUID TheLuid;
            public int Attributes;
        }

	    #endregion
    }
}

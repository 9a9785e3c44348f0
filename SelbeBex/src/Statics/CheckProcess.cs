using System;

namespace SelbeBex.Statics 
{
    /// <summary>
    /// Class CheckProcess, containing functions to manage process execution
    /// </summary>
    public static class CheckProcess 
    {
        /// <summary>
        /// Enum E_ProcessAliveStatus, containing a list of process alive status
        /// </summary>
        public enum E_ProcessAliveStatus
        {
            NeverStart = 0,
            Running = 1,
            Exited = 2,
            NeverStarted = NeverStart,
            Alive = Running
        }

        /// <summary>
        /// Determines whether [is process running] [the specified process name].
        /// </summary>
        /// <param name="pProcessName">Name of the process.</param>
        /// <returns>
        /// 	<c>true</c> if [is process running] [the specified process name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsProcessRunning(string pProcessName) 
        {
            try
            {
                bool result = false;
                // GetUpperBound(0) is -1 for an empty array, so this is true when at least one
                // process has the name.
                if (System.Diagnostics.Process.GetProcessesByName(pProcessName).GetUpperBound(0) >= 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
	    }

        /// <summary>
        /// Determines whether TintWise is running.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if TintWise is running; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTintWiseRunning()
        {
            try
            {
                return (IsProcessRunning(GalraTo.TintWiseProcessName));
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Gets the process by file info.
        /// </summary>
        /// <param name="pFileInfo">The file info.</param>
        /// <param name="pCompletePath">if set to <c>true</c> [p complete path].</param>
        /// <returns>An object <code>System.Diagnostics.Process</code> containing the specified process</returns>
        /// <remarks>
        /// This function can be called directly (without any previous process check) because it already checks
        /// if the specified process is the same that the one we are looking for (by path or by filename). If not, 
        /// returns null.
        /// </remarks>
        public static System.Diagnostics.Process GetProcessByFileInfo(string pFileInfo, bool pCompletePath)
        {
            System.Diagnostics.Process result = null;
            try
            {
                bool found = false;
                System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();
                // Stops at the first match, so only one of several identical processes is
                // returned.
                for (int i = 0; i < processlist.Length && !found; i++)
                {
                    try
                    {
                        string tempFileInfo = "";
                        if (pCompletePath)
                        {
                            // Reading MainModule throws for processes that cannot be accessed,
                            // such as system processes or ones with a different bitness. The inner
                            // catch skips those.
                            tempFileInfo = processlist[i].MainModule.FileName;
                        }
                        else
                        {
                            tempFileInfo = processlist[i].MainModule.ModuleName;
                        }
                        // The comparison ignores case, matching Windows file-name rules.
                        if (tempFileInfo.Equals(pFileInfo, StringComparison.OrdinalIgnoreCase))
                        {
                            result = processlist[i];
                            found = true;
                        }
                    }
                    catch
                    { }
                }

            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Gets the process by complete exe path.
        /// </summary>
        /// <param name="pCompleteExePath">The complete exe path.</param>
        /// <returns>An object <code>System.Diagnostics.Process</code> containing the specified process</returns>
        public static System.Diagnostics.Process GetProcessByCompleteFilePath(string pCompleteExePath)
        {
            return GetProcessByFileInfo(pCompleteExePath, true);
        }

        /// <summary>
        /// Gets the process by complete exe path.
        /// </summary>
        /// <param name="pDirectoryPath">The directory path of the exe</param>
        /// <param name="pFileName">The exe file name</param>
        /// <returns>An object <code>System.Diagnostics.Process</code> containing the specified process</returns>
        public static System.Diagnostics.Process GetProcessByCompleteFilePath(string pDirectoryPath, string pFileName)
        {
            // A trailing backslash on pDirectoryPath yields "\\" in the path, which never matches
            // MainModule.FileName.
            return GetProcessByCompleteFilePath(pDirectoryPath + "\\" + pFileName);
        }
        
        /// <summary>
        /// Gets the process by file name.
        /// </summary>
        /// <param name="pFileName">Name of the p file.</param>
        /// <returns>An object <code>System.Diagnostics.Process</code> containing the specified process</returns>
        public static System.Diagnostics.Process GetProcessByFileName(string pFileName)
        {
            return GetProcessByFileInfo(pFileName, false);
        }

        /// <summary>
        /// Gets the process alive status.
        /// </summary>
        /// <param name="pProcess">The process to retrieve their alive status.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static E_ProcessAliveStatus GetProcessAliveStatus(System.Diagnostics.Process pProcess)
        {
            E_ProcessAliveStatus result = E_ProcessAliveStatus.NeverStart;
            try
            {
                DateTime startTime = DateTime.Now;
                // Reading StartTime throws if the process was never started or cannot be accessed,
                // which is reported as NeverStart.
                startTime = pProcess.StartTime;
                if (pProcess.HasExited == true)
                {
                    result = E_ProcessAliveStatus.Exited;
                }
                else
                {
                    result = E_ProcessAliveStatus.Running;
                }
            }
            catch
            {
                result = E_ProcessAliveStatus.NeverStart;
            }
            return result;
        }
    }
}

/*
 * Moves translation texts between ResX files and lists of Resource, and runs Windows SDK tools to
 * turn them into satellite assemblies. WriteResources and ReadResources convert a Resource list to
 * and from a ResX file. CreateResourcesFile runs ResGen.exe on a source file and checks for the
 * .resources output beside it. CreateDllFromResourcesFile embeds such a file into a DLL with
 * Al.exe and moves it into a culture subfolder of the application's start folder. Both tool calls
 * find the tool through the SDK install folder in the registry and turn any exception into false.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using System.Collections.Generic;

namespace LorleTorUtilities
{

    #region TranslaterUtilities-Class

    /// <summary>
    /// Diverse Funktionen
    /// </summary>
    public static class TranslaterUtilities
    {
        /// <summary>
        /// Each CreateDllFromResourcesFile call creates this event before it starts Al.exe and
        /// clears it after the wait. myAlProcess_Exited signals it only while it is non-null.
        /// </summary>
        private static AutoResetEvent _WaitForExited;

        /// <summary>
        /// Resourcedatei anlegen
        /// </summary>
        /// <param name="pResourcePath">Pfad der Resourcedatei</param>
        /// <param name="pResources">Liste der Resourcen (Resource)</param>
        public static void WriteResources(string pResourcePath, List<Resource> pResources)
        {
            try
            {
                ResXResourceWriter rw = new ResXResourceWriter(pResourcePath);
                for (int i = 0; i < pResources.Count; i++)
                {
                    rw.AddResource(pResources[i].Key, pResources[i].Value);
                }
                // Close writes the collected entries to the path as ResX XML, so the file is only
                // complete after this call.
                rw.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resourcedatei auslsen
        /// </summary>
        /// <param name="pResourcePath">Pfad der Resourcedatei</param>
        /// <returns>List oder Resource</returns>
        public static List<Resource> ReadResources(string pResourcePath)
        {
            try
            {
                List<Resource> _Resources = null;
                ResXResourceReader rr = new ResXResourceReader(pResourcePath);
                _Resources = new List<Resource>();
                // Enumerating the reader parses the file. Each value is turned into text with
                // ToString, so a non-string resource comes back in its type's string form.
                foreach (System.Collections.DictionaryEntry d in rr)
                {
                    Resource _Resource = new Resource();
                    _Resource.Key = d.Key.ToString();
                    _Resource.Value = d.Value.ToString();
                    _Resources.Add(_Resource);
                }
                return _Resources;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resourcedatei (*.resouces) anlegen
        /// </summary>
        /// <param name="pSourceFile">TXT-Datei mit Resourceinformationen</param>
        /// <returns>TRUE, wenn OK, andernfalls FALSE</returns>
        public static bool CreateResourcesFile(string pSourceFile)
        {
            bool _Ret = false;
            try
            {
                // Registry.LocalMachine plus the string gives the full key name
                // HKEY_LOCAL_MACHINE\Software\.... GetValue returns "" when the value is missing.
                // The tool name is appended directly, so the stored folder must end with a
                // backslash.
                string _ProgPath = (string)Registry.GetValue(Registry.LocalMachine
                    + "\\Software\\Microsoft\\Microsoft SDKs\\Windows\\", "CurrentInstallFolder", "");
                _ProgPath += "bin\\ResGen.exe";
                // If the tool or the source is missing, nothing runs and the result stays false.
                if (File.Exists(_ProgPath) && File.Exists(pSourceFile))
                {
                    // Das Programm rufen
                    System.Diagnostics.Process _ResGenProcess = System.Diagnostics.Process.Start(_ProgPath
                        , "\"" + pSourceFile + "\"");
                    // Process.Start can return null when no new process is started. In that case
                    // only the output check below decides the result.
                    if (_ResGenProcess != null)
                    {
                        _ResGenProcess.WaitForExit();
                    }
                    // Prüfen, ob Resourcedatei angelegt wurde
                    FileInfo _FI = new FileInfo(pSourceFile);
                    // ResGen names its output after the source file with a .resources extension.
                    // The check looks in the folder of the source file.
                    string _ResourcesFile = Path.Combine(_FI.DirectoryName, _FI.Name.Replace(".txt", ".resources").Replace(".resx", ".resources"));
                    // Example: C:\Lang\Texte.de.txt leads to C:\Lang\Texte.de.resources. Replace
                    // changes every occurrence of the extension text anywhere in the name.
                    if (File.Exists(_ResourcesFile))
                    {
                        _Ret = true;
                    }
                }
            }
            catch
            {
                // Any exception, for example from a failing process start, ends as false.
                _Ret = false;
            }
            return _Ret;
        }

        /// <summary>
        /// Aus einer Resourcedatei anlegen
        /// </summary>
        /// <param name="pSourceFile">Datei der Resourcen (*.resources)</param>
        /// <param name="pCodeLanguge">Für welche Programmiersprache soll die Resource angelegt werden?</param>
        public static bool CreateDllFromResourcesFile(string pSourceFile, string pCodeLanguge)
        {
            bool _Ret = false;
            try
            {
                string _DllFile = "";
                string[] _Resourcenamensinformationen = null;
                string _ProgPath = (string)Registry.GetValue(Registry.LocalMachine
                    + "\\Software\\Microsoft\\Microsoft SDKs\\Windows\\", "CurrentInstallFolder", "");
                _ProgPath += "bin\\Al.exe";
                if (File.Exists(_ProgPath) && File.Exists(pSourceFile))
                {
                    FileInfo _FI = new FileInfo(pSourceFile);
                    string _RessourceFile = _FI.Name;
                    _Resourcenamensinformationen = _RessourceFile.Split('.');
                    // The name must have exactly three dot-separated parts. Texte.de.resources
                    // gives Texte.resources and the output Texte.resources.dll. Any other shape
                    // leaves _DllFile empty, so the output is named just .dll.
                    if (_Resourcenamensinformationen.Length == 3)
                    {
                        _DllFile = _Resourcenamensinformationen[0] + "." + _Resourcenamensinformationen[2];
                    }
                    System.Diagnostics.Process _MyAlProcess = new System.Diagnostics.Process();
                    _MyAlProcess.StartInfo.FileName = _ProgPath;
                    // /embed puts the .resources file into the assembly. /c: sets the assembly
                    // culture to pCodeLanguge. /out writes the DLL into the application's start
                    // folder.
                    _MyAlProcess.StartInfo.Arguments = " /embed:\"" + _FI.FullName + "\" /c:\"" + pCodeLanguge + "\" /out:\"" + Path.Combine(Application.StartupPath, _DllFile + ".dll") + "\"";
                    _MyAlProcess.StartInfo.UseShellExecute = false;
                    _MyAlProcess.Exited += new EventHandler(myAlProcess_Exited);
                    // Without EnableRaisingEvents the Exited event never fires, and the WaitOne
                    // below would block.
                    _MyAlProcess.EnableRaisingEvents = true;
                    // The event is created before Start, so a very quick exit still finds an event
                    // to signal.
                    _WaitForExited = new AutoResetEvent(false);
                    bool _Started = _MyAlProcess.Start();
                    if (_Started)
                    {
                        // Blocks the calling thread, with no timeout, until the Exited handler
                        // sets the event.
                        _WaitForExited.WaitOne();
                        _WaitForExited = null;
                        if (File.Exists(Path.Combine(Application.StartupPath, _DllFile + ".dll")))
                        {
                            // The culture value also names the subfolder, for example de, matching
                            // the culture-folder layout .NET uses for satellite assemblies.
                            if (!Directory.Exists(Path.Combine(Application.StartupPath, pCodeLanguge)))
                            {
                                Directory.CreateDirectory(Path.Combine(Application.StartupPath, pCodeLanguge));
                            }
                            // Copying with overwrite and then deleting works as a move that
                            // replaces a DLL from an earlier run.
                            File.Copy(Path.Combine(Application.StartupPath, _DllFile + ".dll")
                                , Path.Combine(Application.StartupPath, pCodeLanguge + "\\" + _DllFile + ".dll"), true);
                            File.Delete(Path.Combine(Application.StartupPath, _DllFile + ".dll"));
                            _Ret = true;
                        }
                    }
                }
            }
            catch
            {
                // A failure of Al.exe, the copy or the delete ends as false. A DLL may then still
                // lie in the start folder.
                _Ret = false;
            }
            return _Ret;
        }

        /// <summary>
        /// AL.Exe wurde ausgeführt
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        private static void myAlProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Runs when Al.exe exits. The null check ignores a signal that arrives after the
                // waiting call has cleared the field.
                if (_WaitForExited != null)
                {
                    _WaitForExited.Set();
                }
            }
            catch { }
        }
    } // Class TranslaterUtilities

    #endregion // TranslaterUtilities-Class

}

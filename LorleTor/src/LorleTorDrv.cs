using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using LorleTorUtilities;
using SelbeBex.Statics;

namespace LorleTor
{
    public class TranslaterDrv : IDisposable
    {
        ITranslaterPlugin _TranslaterPlugin = null;
        /// <summary>
        /// The current culture is taken when the object is created. Call SetCurrentCulture after
        /// loading user preferences to change it.
        /// </summary>
        private  CultureInfo _Culture = CultureInfo.CurrentCulture;
        private  CultureInfo _DefaultCulture = CultureInfo.CreateSpecificCulture("en");
        private string _PluginPath = "";

        #region Constructor

        /// <summary>
        /// Constructor when the path contening the plugins is not specified
        /// </summary>
        public TranslaterDrv()
        {
            
        }


        /// <summary>
        /// Constructor when the path contening the plugins is specified
        /// </summary>
        /// <param name="pPluginPath">The path of the plugin</param>
        public TranslaterDrv(string pPluginPath)
        {
            // A bad path never stops construction. IsPluginReady then tells whether a plugin was
            // loaded.
            try
            {
                PluginPath = pPluginPath;
            }
            catch
            {
                // Do Nothing
            }
        }
        #endregion

        #region Public Methods 

        /// <summary>
        /// Set the path of the plugins, each plugin has a file name and a directory name that name is the culture used for translate for exemple pl-PL
        /// </summary>
        /// <value>The path of the directory that contains directory the name is the culture</value>
        public string PluginPath 
        {
            get
            {
                return _PluginPath;
            }
            set
            {
                _PluginPath = value;
                try
                {
                    _TranslaterPlugin = null;
                    List<PluginServices.AvailablePlugin> plugins = PluginServices.findPlugins(_PluginPath, "ITranslaterPlugin");
                    foreach (PluginServices.AvailablePlugin ap in plugins)
                    {
                        object theObject = PluginServices.createInstance(ap);
                        ITranslaterPlugin gp = (ITranslaterPlugin)theObject;
                        _TranslaterPlugin = gp;
                    }
                }
                catch
                {
                    // Do Nothing
                }
            }
        }

        /// <summary>
        /// Verify if the plugin is loaded
        /// </summary>
        public bool IsPluginReady
        {
            get
            {
                try
                {
                    return !(_TranslaterPlugin == null);
                }
                catch (Exception e)
                {
                    throw e;
                }                
            }
        }
        
        /// <summary>
        /// Sets the current Culture, usually from this library there is no way to set this information, because you can load a people prefers before
        /// So it has to call this function after loading the user preference
        /// </summary>
        /// <param name="pName">Name of the Culture example fr-FR</param>
        public void SetCurrentCulture(string pName)
        {
            try
            {
                // CreateSpecificCulture maps a neutral name to a specific culture, so "fr" becomes
                // a culture such as fr-FR. An unknown name throws to the caller.
                _Culture = CultureInfo.CreateSpecificCulture(pName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets the default Culture, usually it is en for english, but you can choose what do you want, if there is no key for the 
        /// current culture that function return a result with the culture === _DefaultCulture
        /// </summary>
        /// <param name="pName">Name of the Culture example fr-FR</param>
        public void SetDefaultCulture(string pName)
        {
            try
            {
                _DefaultCulture = CultureInfo.CreateSpecificCulture(pName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Find the translate key associated to the code
        /// If no translation is found, the code itself is returned
        /// </summary>
        /// <param name="pCode">Key of the translation</param>
        public string GetString(string pCode)
        {
            return GetString(pCode, true);
        }

        /// <summary>
        /// Find some translate key associated to the code given
        /// The keys if not found the key
        /// </summary>
        /// <param name="pCodes">Keys of the translations</param>
        public string[] GetStrings(string[] pCodes)
        {
            try
            {
                // If any element throws, the whole result becomes null. A null pCodes array also
                // gives null.
                string[] results = new string[pCodes.Length];
                for (int i = 0; i < pCodes.Length; i++)
                {
                    results[i] = GetString(pCodes[i]);
                }
                return results;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Find the string associated to the code, and if the code is not found with the CurrentCulture and DefaultCulture,
        /// there is a berifier to specify if the code must be the default result or "" if no result is found 
        /// </summary>
        /// <param name="pCode">Key of the translation</param>
        public string GetString(string pCode, bool pCodeIsDefaultResult)
        {
            if (pCodeIsDefaultResult)
            {
                return GetString(pCode, pCode);
            }
            else
            {
                return GetString(pCode, "");
            }
        }

        /// <summary>
        /// Find the translation string of the code given, and if there is no result return the parameter pDefault
        /// </summary>
        /// <param name="pCode">Key of the translation</param>
        /// <param name="pDefault">The default value to output if nothing is found</param>
        public string GetString(string pCode, string pDefault)
        {
            string result = "";

            try
            {
                // Both the stored key and the lookup code pass through GetFormattedControlText, so
                // "&Save..." and "Save" look up the same key "Save", and "First Name:" looks up
                // "FirstName".
                string codeFormatted = GetFormattedControlText(pCode);
                result = _TranslaterPlugin.GetString(codeFormatted, _Culture);
                if (result == null || result == "")
                {
                    // The fallback lookup is skipped when both cultures share a name, compared
                    // case-insensitively, so "en" and "EN" count as one culture and the plugin is
                    // asked only once.
                    if (!_Culture.Name.Equals(_DefaultCulture.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        result = _TranslaterPlugin.GetString(codeFormatted, _DefaultCulture);
                    }
                    if (result == null || result == "")
                    {
                        result = pDefault;
                    }
                }
            }
            catch
            {
                result = pDefault;
            }

            return result;
        }

        /// <summary>
        /// Translate the form and all its controls
        /// </summary>
        /// <param name="pForm">The form</param>
        public bool TranslateForm(Form pForm)
        {
            bool result = false;
            try
            {
                // Layout is suspended during the walk so the controls are not laid out again after
                // every text change. If the walk throws, ResumeLayout is not reached.
                pForm.SuspendLayout();
                result = TranslateControlAndChilds(pForm);
                pForm.ResumeLayout(true);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Translate the control and all its childs
        /// </summary>
        /// <param name="pControl">The parent control</param>
        public bool TranslateControlAndChilds(Control pControl)
        {
            bool result = false;
            try
            {
                result = TranslateControlAndChilds((object)pControl);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Translate all the possible text listed in the dll HERO_TransltaerUtilities in some manner controls and also some DataGridView, ToolStrip and DropDownItems
        /// </summary>
        /// <param name="pObject">Can be a string or a control</param>
        public bool TranslateControlAndChilds(object pObject)
        {
            bool result = false;
            try
            {
                PropertyInfo pi = null;
                if (pObject != null)
                {
                    string valueToTranslate = "";
                    string codeToTranslate = "";
                    Type t = pObject.GetType();

                    // Find the Tag Value
                    try
                    {
                        PropertyInfo propertyInfoTag = t.GetProperty("Tag");
                        object objectTag = propertyInfoTag.GetValue(pObject, null);
                        if (objectTag != null && objectTag is string)
                        {
                            codeToTranslate = (string)objectTag;
                        }
                        // The Tag lookup runs first. An empty result, whether from no string Tag
                        // or from a missing key, lets the lookups by Name and then by Text run.
                        if (codeToTranslate != null && codeToTranslate != "")
                        {
                            valueToTranslate = GetString(codeToTranslate, false);
                        }
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    // Objects tagged "DoNotTranslate" keep their text, but their children, grid
                    // columns, toolbar items, menu items and combo entries are still visited
                    // below, since that walk runs outside this check.
                    if (!codeToTranslate.Equals("DoNotTranslate"))
                    {
                        // Find the Value with the Name Property
                        if (valueToTranslate == "")
                        {
                            try
                            {
                                PropertyInfo propertyInfoName = t.GetProperty("Name");
                                string propertyName = (string)propertyInfoName.GetValue(pObject, null);
                                if (propertyName != "")
                                {
                                    valueToTranslate = GetString(propertyName, false);
                                }
                            }
                            catch
                            {
                                // DO NOTHING
                            }
                        }

                        // Find the Value with the Text Property
                        if (valueToTranslate == "")
                        {
                            // Find the Value
                            if (pObject is string)
                            {
                                valueToTranslate = GetString(GetFormattedControlText((string)pObject), false);
                            }
                            else if (pObject is DataGridViewColumn)
                            {
                                DataGridViewColumn datagridviewcolumn = (DataGridViewColumn)pObject;
                                string valueToFind = datagridviewcolumn.HeaderText;

                                if (valueToFind != "")
                                {
                                    valueToTranslate = GetString(GetFormattedControlText(valueToFind), false);
                                }
                            }
                            else
                            {
                                try
                                {
                                    pi = t.GetProperty("Text");
                                    // A null Text throws when passed to GetFormattedControlText,
                                    // and the catch clears pi. The setter below then looks the
                                    // property up again.
                                    string valueToFind = (string)pi.GetValue(pObject, null);
                                    if (valueToFind != "")
                                    {
                                        valueToTranslate = GetString(GetFormattedControlText(valueToFind), false);
                                    }
                                }
                                catch
                                {
                                    pi = null;
                                }
                            }
                        }
                        

                        // Set the Translation
                        if (valueToTranslate != "")
                        {
                            // Assigning to pObject only changes the local parameter. A translated
                            // string passed in is not returned to the caller.
                            if (pObject is string)
                            {
                                pObject = valueToTranslate;
                            }
                            if (pObject is DataGridViewColumn)
                            {
                                DataGridViewColumn datagridviewcolumn = (DataGridViewColumn)pObject;
                                datagridviewcolumn.HeaderText = valueToTranslate;
                            }
                            else
                            {
                                try
                                {
                                    // pi is still null when the value came from the Tag or the
                                    // Name, because Text was not read in that case. The Text
                                    // property is then looked up here before setting it.
                                    if (pi == null)
                                    {
                                        pi = t.GetProperty("Text");
                                    }
                                    pi.SetValue(pObject, valueToTranslate, null);
                                }
                                catch
                                {
                                    // Do Nothing
                                }
                            }
                        }
                    }
                    // Children are walked whether or not this object's own text was replaced. A
                    // control that has no key still has its children translated.
                    if (pObject is Control)
                    {
                        Control pControl = (Control)pObject;
                        // Load childs
                        if (pControl.HasChildren)
                        {
                            if (pControl.Controls != null)
                            {
                                foreach (Control c in pControl.Controls)
                                {
                                    TranslateControlAndChilds(c);
                                }
                            }
                        }
                    }
                    if (pObject is DataGridView)
                    {
                        DataGridView datagridview = (DataGridView)pObject;

                        // Load childs
                        if (datagridview.Columns != null)
                        {
                            for (int i = 0; i < datagridview.Columns.Count; i++)
                            {
                                TranslateControlAndChilds(datagridview.Columns[i]);
                            }
                        }
                    }
                    if (pObject is ToolStrip)
                    {
                        ToolStrip toolstrip = (ToolStrip)pObject;

                        // Load childs
                        if (toolstrip.Items != null)
                        {
                            for (int i = 0; i < toolstrip.Items.Count; i++)
                            {
                                TranslateControlAndChilds(toolstrip.Items[i]);
                            }
                        }

                    }
                    if (pObject is ToolStripDropDownItem)
                    {
                        ToolStripDropDownItem toolstripdropdownitem = (ToolStripDropDownItem)pObject;

                        // Load childs
                        if (toolstripdropdownitem.DropDownItems != null)
                        {
                            for (int i = 0; i < toolstripdropdownitem.DropDownItems.Count; i++)
                            {
                                TranslateControlAndChilds(toolstripdropdownitem.DropDownItems[i]);
                            }
                        }
                    }
                    // Combo entries are translated in place by their own text. The cast to string
                    // throws for entries that are not strings, and that ends the whole call with
                    // false.
                    if (pObject is ComboBox)
                    {
                        ComboBox comboBox = (ComboBox)pObject;
                        if (comboBox.Items != null)
                        {
                            for (int i = 0; i < comboBox.Items.Count; i++)
                            {
                                valueToTranslate = GetString(GetFormattedControlText((string)comboBox.Items[i]), false);
                                if (valueToTranslate != "")
                                {
                                    comboBox.Items[i] = valueToTranslate;

                                }
                            }
                        }
                    }

                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Keeps only letters, digits and underscores, so "&amp;File_1 (x)" becomes "File_1x". An
        /// empty or all-punctuation text gives "", and a null text also gives "" through the catch.
        /// </summary>
        private string GetFormattedControlText(string pControlText)
        {
            string result = "";
            try
            {
                for (int i = 0; i < pControlText.Length; i++)
                {
                    bool isLetterOrNumber = (Char.IsLetter(pControlText[i]) || Char.IsNumber(pControlText[i]) || pControlText[i] == '_');
                    if (isLetterOrNumber)
                    {
                        result += pControlText[i].ToString();
                    }
                }
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Translate the form and all its controls
        /// </summary>
        /// <param name="pForm">The form</param>
        public bool TranslateForm(SelbeBex.BaseFormGradient pForm)
        {
            bool result = false;
            try
            {                
                // The form is handled as a plain Form, so it goes through the same walk as any
                // other form.
                return TranslateForm((Form)pForm);
            }
            catch
            {
                result = false;
            }
            return result;
            
        }

        /// <summary>
        /// Dispose memory
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The plugin is disposed only when it is loaded.
                if (IsPluginReady)
                {
                    ((IDisposable)_TranslaterPlugin).Dispose();
                }
            }
            catch
            {
                // Do nothing
            }
        }
        #endregion

        #region Plugin Methods
        /// <summary>
        /// Get a dictionary enumerator of all the keys from the list
        /// </summary>
        public IDictionaryEnumerator GetEnumerator()
        {
            try
            {
                // This throws when no plugin is loaded. Keys are listed only for the current
                // culture and not for the default culture.
                return _TranslaterPlugin.GetEnumerator(_Culture);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Extra Methods
        /// <summary>
        /// Get a list of available cultures
        /// </summary>
        public List<AvailableCulture> GetAvailableCultures()
        {            
            try
            {
                List<AvailableCulture> result = new List<AvailableCulture>();
                // A missing or empty plugin path makes this throw to the caller.
                DirectoryInfo directories = new DirectoryInfo(_PluginPath);
                DirectoryInfo[] cultures = directories.GetDirectories();
                // Each subfolder whose name is a valid culture name, such as fr-FR, is listed.
                // Other folders are skipped without error.
                foreach (DirectoryInfo c in cultures)
                {
                    try
                    {
                        CultureInfo culture = CultureInfo.CreateSpecificCulture(c.Name);
                        AvailableCulture cu = new AvailableCulture();
                        cu.Culture = culture;
                        cu.FolderName = c.Name;
                        result.Add(cu);
                    }
                    catch
                    {
                        // Do Nothing
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
    }

    /// <summary>
    /// A simple culture
    /// </summary>
    public struct AvailableCulture
    {
        /// <summary>
        /// The Culture Info
        /// </summary>
        public CultureInfo Culture;
        /// <summary>
        /// The path of directory that contains The Culture example fr, fr-FR, en, en-US
        /// </summary>
        public string FolderName;
    }
}

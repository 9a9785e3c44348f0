/*
 * Holds the paths, names, version and description of the current database. Setting
 * CurrentDBVersion rewrites the description as the name followed by the version, and setting
 * CurrentDBDescription reads the version from the description's last word. Both setters swallow
 * every exception. Set CurrentDBName before CurrentDBVersion, because the description captures the
 * name only at that moment.
 */
namespace SelbeBex.Statics
{
    public class StandardDBInfo
    {
        private string _GeneralDBPath = "";
        private string _CurrentDBPath = "";
        private string _CurrentDBName = "";
        private string _CurrentCustomDBName = "";
        private string _CurrentCustomDBPath = "";
        private FileVersion _CurrentDBVersion = new FileVersion(0, 0, 0);
        private string _CurrentDBDescription = "";

        public StandardDBInfo()
        {

        }

        public string GeneralDBPath
        {
            get { return _GeneralDBPath; }
            set { _GeneralDBPath = value; }
        }
        public string CurrentDBPath
        {
            get { return _CurrentDBPath; }
            set { _CurrentDBPath = value; }
        }
        public string CurrentDBName
        {
            get { return _CurrentDBName; }
            set { _CurrentDBName = value; }
        }
        public string CurrentCustomDBName
        {
            get { return _CurrentCustomDBName; }
            set { _CurrentCustomDBName = value; }
        }
        public string CurrentCustomDBPath
        {
            get { return _CurrentCustomDBPath; }
            set { _CurrentCustomDBPath = value; }
        }
        public FileVersion CurrentDBVersion
        {
            get { return _CurrentDBVersion; }
            set
            {
                try
                {
                    _CurrentDBVersion = value;
                    // With name "Main" and version 1.2.3, the description becomes "Main 1.2.3". If
                    // value is null, the field is already null when ToString throws, and the
                    // description stays as it was.
                    _CurrentDBDescription = _CurrentDBName + " " + _CurrentDBVersion.ToString();
                }
                catch { }
            }
        }

        public string CurrentDBDescription
        {
            get { return _CurrentDBDescription; }
            set
            {
                try
                {
                    _CurrentDBDescription = value;
                    // Splits on spaces and treats the last word as the version, so "Main 1.2.3"
                    // sets version 1.2.3. An empty or all-space description leaves the version
                    // unchanged. If the last word does not parse, the version is already a new
                    // instance holding 0.0.0 or the parts that parsed first, and the description
                    // keeps the given text.
                    string[] vSplitted = _CurrentDBDescription.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (vSplitted.Length > 0)
                    {
                        _CurrentDBVersion = new FileVersion();
                        _CurrentDBVersion.LoadFromVersionString(vSplitted[vSplitted.Length - 1]);
                    }
                }
                catch { }
            }
        }
    }
}

/*
 * Keeps the dispensing-can list scrolled to the newest selection: when the list's selection
 * changes, the first item added to the selection is scrolled into view, and any exception raised
 * while doing so is logged rather than propagated.
 */
using System;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Логика взаимодействия для DispensingColorantsUC.xaml
    /// </summary>
    public partial class DispensingColorantsUC : UserControl
    {
        #region Private variables
        private velveVex.ILog _Log = null;
        #endregion

        #region Constructor
        public DispensingColorantsUC()
        {
            InitializeComponent();

            // Named after the runtime type, so a derived control logs under its own name.
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
        }
        #endregion

        #region Private Functions
        private void lvDispCanItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems != null)
                {
                    if (e.AddedItems.Count > 0)
                    {
                        lvDispCanItems.ScrollIntoView(e.AddedItems[0]);
                    }
                }
            }
            catch (Exception ex)
            { _Log.Error("Runtime error", ex); }
        }
        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace syriRo.UserControls
{
    /// <summary>
    /// Helpers shared by the controls.
    /// </summary>
    public static class UCsUtilities
    {
        private static bool _ResourcesLoaded;

        /// <summary>
        /// Merges the controls' resources (UCsResources.xaml: icons, brushes, styles that the
        /// converters look up on the application) into the running application, once.
        /// </summary>
        public static void LoadResources()
        {
            if (_ResourcesLoaded || Application.Current == null) return;
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/syriRoUserControls;component/src/UCsResources.xaml") });
            _ResourcesLoaded = true;
        }

        /// <summary>
        /// Gives keyboard focus to the element on its dispatcher thread (the view models call this
        /// from their tasks), once pending layout is done.
        /// </summary>
        public static void SetFocus(Dispatcher pDispatcher, UIElement pElement)
        {
            if (pDispatcher == null || pElement == null) return;
            pDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                pElement.Focus();
                Keyboard.Focus(pElement);
            }));
        }
    }
}

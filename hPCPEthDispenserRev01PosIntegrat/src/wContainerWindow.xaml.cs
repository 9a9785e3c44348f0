/*
 * Hosts one user control passed in through ContainerWindowArgs in a WPF window, and sizes and
 * positions the window from that control once it has loaded. A user's close attempt is cancelled
 * and turned into minimizing unless _CloseAllowed is set. That flag is set either by the hosted
 * view model's CloseRequired or Terminated event, which goes through UC_CloseRequired and
 * DisposeAll, or by ForceToClose. When the content is a DispenserStatusUC, the window becomes a
 * status window: it subscribes to the driver's alarm changes and minimizes again two seconds after
 * a change if the driver no longer reports alarms. Every WindowState change goes through
 * ManageStatusWindowStateAndVisibility, which also moves the window off-screen and out of the
 * taskbar when the integrator is invisible.
 */
using velveVex;
using hStorageManagementPCL;
using hDispenserInterfaces;
using syriRo;
using syriRo.Dispenser;
using syriRo.UserControls;
using syriRo.ViewModels;
using hSharedStringsPCL.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Logica di interazione per wContainerWindow.xaml
    /// </summary>
    public partial class wContainerWindow : Window
    {
        #region Fields

        /// <summary>
        /// __(.NET type SAETPCPRev1Dispenser)
        /// </summary>
        private SAETPCPRev1Dispenser _Drv = null;

        /// <summary>
        /// __(.NET type bool)
        /// </summary>
        private bool _CloseAllowed = false;

        /// <summary>
        /// __(.NET type ILog)
        /// </summary>
        private ILog _Log = null;


        /// <summary>
        /// __(.NET type bool)
        /// </summary>
        private bool _DeleteCloseRequiredEventAssociation = false;

        /// <summary>
        /// __(.NET type bool)
        /// </summary>
        private bool _DeleteTerminatedEventAssociation = false;

        /// <summary>
        /// __(.NET type bool)
        /// </summary>
        private bool _IsIntegratorInvisible = false;

        /// <summary>
        /// Set only in Window_Loaded when the content is a DispenserStatusUC; Window_StateChanged
        /// reacts only while it is true.
        /// </summary>
        private bool _IsStatusWin = false;

        /// <summary>
        /// __(.NET type bool)
        /// </summary>
        private bool _HideStatusAutomatically = false;

        #endregion Fields




        #region Constructors

        /// <summary>
        /// __(TGC= Construttore classe wContainerWindow)
        /// </summary>
        public wContainerWindow(ContainerWindowArgs pArgs)
        {
            // InitializeComponent must run first, because it creates ucContainer, which the
            // constructor fills a few lines below.
            InitializeComponent();
            // The logger is named after the hosted control's type, so log entries show which page
            // raised them; a null UserControl would throw here, outside the try block.
            _Log = velveVex.LogManager.GetLogger(pArgs.UserControl.GetType().Name);
            //
            _Drv = pArgs.Drv;
            // Read on every call to ManageStatusWindowStateAndVisibility to decide whether
            // minimizing also hides the window off-screen.
            _IsIntegratorInvisible = pArgs.IsIntegratorInvisible;
            //
            this.ucContainer.Content = pArgs.UserControl;
            //
            try
            {
                // At most one subscription is made: a view model that implements
                // ICloseableViewModel takes priority, and the matching flag tells DisposeAll which
                // handler to detach. Both events lead to UC_CloseRequired.
                if (pArgs.UserControl.DataContext is ICloseableViewModel)
                {
                    (pArgs.UserControl.DataContext as ICloseableViewModel).CloseRequired += UC_CloseRequired;
                    _DeleteCloseRequiredEventAssociation = true;
                }
                else if (pArgs.UserControl.DataContext is TELREVEXDispenseProductionPageHostVM)
                {
                    (pArgs.UserControl.DataContext as TELREVEXDispenseProductionPageHostVM).Terminated += UC_CloseRequired;
                    _DeleteTerminatedEventAssociation = true;
                }
            }
            catch (Exception ex)
            {
                // A failure here, or a null or unknown DataContext, is only logged. In that case
                // nothing ever sets _CloseAllowed except ForceToClose, so user close attempts keep
                // turning into minimizing.
                _Log.Error("Runtime error", ex);
            }
        }




        #endregion




        #region Properties

        /// <summary>
        /// __(TGC= Contained user control)
        /// </summary>
        private UserControl ContainedUserControl
        {
            get
            {
                // Returns null when the container is empty or holds something other than a
                // UserControl; the double-click handler relies on this null check.
                UserControl outVal = null;
                //
                if (ucContainer?.Content != null && ucContainer.Content is UserControl)
                {
                    outVal = ucContainer.Content as UserControl;
                }
                //
                return outVal;
            }
        }

        #endregion Properties




        #region Methods

        /// <summary>
        /// __(TGC= Cancella tutte le associazioni)
        /// </summary>
        private void DisposeAll()
        {
            // Callers set _CloseAllowed before invoking this method, so the Close call at the end
            // passes Window_Closing without being cancelled.
            try
            {
                // The if/else-if mirrors the constructor, so only the handler that was actually
                // attached is removed.
                if (_DeleteCloseRequiredEventAssociation)
                {
                    ((ICloseableViewModel)(ucContainer.Content as UserControl).DataContext).CloseRequired -= UC_CloseRequired;
                }
                else if (_DeleteTerminatedEventAssociation)
                {
                    ((TELREVEXDispenseProductionPageHostVM)(ucContainer.Content as UserControl).DataContext).Terminated -= UC_CloseRequired;
                }
                // Alarms_PropertyChanged is attached only for status windows, but removal is
                // attempted whenever a driver is present.
                if (_Drv != null)
                {
                    _Drv.Status.GeneralStatus.Alarms.PropertyChanged -= Alarms_PropertyChanged;
                }
                // il drv non può essere resettato perchè non viene reistanziato
                //
                Close();
            }
            catch (Exception ex)
            {
                // If anything throws before Close, the window stays open. _CloseAllowed is already
                // true, though, so a later close attempt is no longer cancelled.
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Methods




        #region Eventi

        #region Eventi locali

        #endregion Eventi locali


        #region Eventi Windows


        #region Window_Closing

        /// <summary>
        /// __(TGC= UC_CloseRequired)
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "<In sospeso>")]
        private void UC_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                //
                try
                {
                    // Must be set before DisposeAll runs Close; otherwise Window_Closing would
                    // cancel the close and minimize the window instead.
                    _CloseAllowed = true;
                    //
                    this.Dispatcher.Invoke(DisposeAll);
                    //
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Window_Closing



        #region Window_Loaded

        /// <summary>
        /// __(TGC= Window_Loaded)
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after layout, so the hosted control's ActualWidth and ActualHeight are measured
            // values and the window can be fitted to them.
            try
            {
                // Adds half a pixel to each dimension that is above zero. For example, an
                // ActualWidth of 800 becomes a window width of 800.5, while a MinWidth of 0 stays
                // 0 and so adds no minimum.
                var ToleranceForMinimumSize = 0.5;
                //
                var letMinHeight = 0.0;
                var letCurrentHeight = 0.0;
                var letMinWidth = 0.0;
                var letCurrentWidth = 0.0;
                //
                // Title
                //
                if (ucContainer.Content is UserControl)
                {
                    UserControl curUserControl = ucContainer.Content as UserControl;
                    //
                    if (curUserControl.DataContext != null && curUserControl.DataContext is BasePageVM)
                    {
                        try
                        {
                            // Errors reading the view model's title are swallowed, and the window
                            // keeps its previous title.
                            Title = ((BasePageVM)curUserControl.DataContext).WindowTitle;
                        }
                        catch
                        {
                            // 
                        }

                    }
                    //
                    // In order to avoid that user control is clipped, we have to explicitly
                    // add some pixels to min whidth and height properties.
                    // XAML min size properties are always ZERO, so I use the runtime properties 
                    //
                    letMinHeight = curUserControl.MinHeight;
                    letCurrentHeight = curUserControl.ActualHeight;
                    letMinWidth = curUserControl.MinWidth;
                    letCurrentWidth = curUserControl.ActualWidth;
                    //
                    if (letCurrentWidth > 0)
                    {
                        letCurrentWidth = letCurrentWidth + ToleranceForMinimumSize;
                    }
                    if (letCurrentHeight > 0)
                    {
                        letCurrentHeight = letCurrentHeight + ToleranceForMinimumSize;
                    }
                    if (letMinWidth > 0)
                    {
                        letMinWidth = letMinWidth + ToleranceForMinimumSize;
                    }
                    if (letMinHeight > 0)
                    {
                        letMinHeight = letMinHeight + ToleranceForMinimumSize;
                    }
                    //
                    if (curUserControl is IBaseUC)
                    {
                        // Resizeable gives the window the control's size and minimums and lets the
                        // user resize it. FitOnlyBySize makes the window borderless and locks it
                        // to the padded current size. Any other mode fills the whole work area
                        // without a border.
                        switch ((curUserControl as IBaseUC).SizeMode)
                        {
                            case E_BaseUCResizeRequiredMode.Resizeable:
                                Height = letCurrentHeight;
                                Width = letCurrentWidth;
                                MinWidth = letMinWidth;
                                MinHeight = letMinHeight;
                                ResizeMode = ResizeMode.CanResize;
                                break;
                            case E_BaseUCResizeRequiredMode.FitOnlyBySize:
                                WindowStyle = WindowStyle.None;
                                ResizeMode = ResizeMode.NoResize;
                                //
                                Height = letCurrentHeight;
                                MinHeight = Height;
                                MaxHeight = Height;
                                //
                                Width = letCurrentWidth;
                                MinWidth = Width;
                                MaxWidth = Width;
                                break;
                            default:        // E_BaseUCResizeRequiredMode.WorkAreaSpecified
                                WindowStyle = WindowStyle.None;
                                ResizeMode = ResizeMode.NoResize;
                                Height = SystemParameters.WorkArea.Height;
                                Width = SystemParameters.WorkArea.Width;
                                break;
                        }
                    }
                    //
                    if (ucContainer?.Content != null && ucContainer.Content is DispenserStatusUC)
                    {
                        // The status window enlarges whatever minimum was set above by 25 wide and
                        // 45 high and uses that as its size. For example, a minimum of 300.5×200.5
                        // gives a window of 325.5×245.5, and a control that is not an IBaseUC
                        // gives 25×45.
                        _IsStatusWin = true;
                        //
                        MinWidth += 25;
                        MinHeight += 45;
                        WindowStyle = WindowStyle.SingleBorderWindow;
                        //
                        Width = MinWidth;
                        Height = MinHeight;
                        //
                        Top = SystemParameters.WorkArea.Height - Height;
                        Left = Left = Math.Max(0, SystemParameters.WorkArea.Left);
                        //
                        Title = hSharedStringsPCL.Properties.Resources.DispenserStatus;
                        //
                        _Drv.SetAlarmsSynchronizationContext(SynchronizationContext.Current);
                        //
                        _Drv.Status.GeneralStatus.Alarms.PropertyChanged += Alarms_PropertyChanged;
                        //
                        try
                        {
                            // The status window starts minimized unless the driver currently
                            // reports alarms; an exception during that check also minimizes it.
                            if (_Drv != null)
                            {
                                //
                                if (!_Drv.IsInAlarms(false))
                                {
                                    ManageStatusWindowStateAndVisibility(WindowState.Minimized);
                                }
                                else
                                {
                                    // Rimane visibile
                                }
                            }
                            else
                            {
                                ManageStatusWindowStateAndVisibility(WindowState.Minimized);
                            }
                        }
                        catch 
                        {
                            ManageStatusWindowStateAndVisibility(WindowState.Minimized);
                        }
                    }
                    else
                    {
                        // Non-status windows are centred in the work area, clamped so they never
                        // start above or left of it. For example, a 1920×1040 area and an 800×600
                        // window give Left 560 and Top 220.
                        Top = Math.Max((SystemParameters.WorkArea.Height - Height) 
                                        / 2, SystemParameters.WorkArea.Top);
                        
                        Left = Math.Max((SystemParameters.WorkArea.Width - Width) 
                                        / 2, SystemParameters.WorkArea.Left);
                    }
                    //
                }
                //
            }
            catch (Exception ex)
            {
                // Load errors are shown to the user in a message box rather than only logged.
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// __(TGC= Alarms_PropertyChanged)
        /// </summary>
        private void Alarms_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only AlarmsWord changes count. The handler never brings the window up; it can
                // only minimize it once alarms have cleared.
                if (e.PropertyName.Equals("AlarmsWord"))
                {
                    // The task waits two seconds on a worker thread, so the UI thread is not
                    // blocked, then asks the driver again. The window is minimized through the
                    // dispatcher only if no alarm remains at that point.
                    Task taskToRun = new Task(() =>
                    {
                        Task.Delay(2000).Wait();
                        //
                        if (!_Drv.IsInAlarms(true))
                        {
                            var letWorkToRun = new Action(() =>
                            {
                                ManageStatusWindowStateAndVisibility(WindowState.Minimized);
                            });
                            //
                            Dispatcher.Invoke(letWorkToRun);
                        }
                        // else niente. Deve rimanere su
                    });
                    taskToRun.Start();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Window_Loaded


        #region Window_MouseClick

        /// <summary>
        /// __(TGC= Gestore evento)
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Dragging starts only when the press falls in the top 25 pixels, as decided by
                // IsTitleBarClicked.
                if (IsTitleBarClicked(e.GetPosition(this)))
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// __(TGC= Window_MouseDoubleClick)
        /// </summary>
        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (IsTitleBarClicked(e.GetPosition(this)))
                    {
                        UserControl curUserControl = ContainedUserControl;
                        //
                        if (curUserControl != null)
                        {
                            // Only work-area windows are moved back to the screen origin. This
                            // undoes a drag, since these borderless windows have no other way to
                            // reset their position.
                            if (curUserControl is IBaseUC
                                    && (curUserControl as IBaseUC).SizeMode == E_BaseUCResizeRequiredMode.WorkAreaSpecified)
                            {
                                this.Top = 0;
                                this.Left = 0;
                                this.UpdateLayout();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Window_MouseClick


        #region Window_StateChanged

        /// <summary>
        /// __(TGC= Window_StateChanged)
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // Re-applies the state the user just chose, so a manual minimize or restore also
                // updates Left and ShowInTaskbar for the status window.
                if (_IsStatusWin)
                {
                    ManageStatusWindowStateAndVisibility(WindowState);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Window_StateChanged


        #region Window_Closing

        /// <summary>
        /// __(TGC= wContainerWindow_Closing)
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "<In sospeso>")]
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (!_CloseAllowed)
                {
                    // Applies to every hosted window, not only the status window: until a close is
                    // allowed, pressing close only minimizes the window.
                    e.Cancel = true;
                    ManageStatusWindowStateAndVisibility(WindowState.Minimized);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Window_Closing

        #endregion Eventi Windows

        #endregion Eventi




        #region Subroutines & functions

        /// <summary>
        /// __(TGC= Manage visibility & ...)
        /// </summary>
        private void ManageStatusWindowStateAndVisibility(WindowState pState)
        {
            try
            {
                // Invoke runs the update synchronously on the UI thread, so this method can be
                // called from the background alarm task as well as from UI handlers.
                Dispatcher.Invoke(() =>
                {
                    WindowState = pState;
                    //
                    if (_IsIntegratorInvisible)
                    {
                        // These changes happen only when the integrator is invisible. Normal and
                        // Maximized bring the window back to Left 0 and into the taskbar.
                        switch (pState)
                        {
                            case WindowState.Normal:
                            case WindowState.Maximized:
                                Left = 0;
                                ShowInTaskbar = true;
                                break;
                            case WindowState.Minimized:
                                // Minimizing hides the window only when _HideStatusAutomatically
                                // is set: it moves to Left 10000 and leaves the taskbar. Otherwise
                                // it stays a normal minimized window.
                                if (_HideStatusAutomatically)
                                {
                                    Left = 10000;
                                    ShowInTaskbar = false;
                                }
                                break;
                        }
                    }
                    //
                    UpdateLayout();
                });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// __(TGC= Title bar is clicked ?)
        /// </summary>
        /// <param name="pClickedPoint"></param>
        /// <returns></returns>
        private bool IsTitleBarClicked(Point pClickedPoint)
        {
            // The point is in window coordinates, and the test is inclusive: Y = 25 counts as the
            // title bar, while Y = 25.5 does not.
            var outVal = false;

            try
            {
                var clickY = pClickedPoint.Y;

                // 
                // Considero la titlebar fino a 25 pixn
                //
                outVal = clickY <= 25;
                //
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                outVal = false;
            }
            //
            return outVal;
        }

        #endregion Subroutines & functions




        #region Public api

        /// <summary>
        /// __(TGC= Forza chiusura windows.)
        /// </summary>
        public void ForceToClose()
        {
            try
            {
                // Set before Close so Window_Closing lets it through. Unlike DisposeAll, this path
                // does not detach the view-model or alarm handlers.
                _CloseAllowed = true;
                Dispatcher.Invoke(Close);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// __(TGC= Rende visibile)
        /// </summary>
        /// <param name="pHideAutomatically"></param>
        public void ShowMe(bool pHideAutomatically)
        {
            try
            {
                // Stored before the state change, so every later minimize, whether from the alarm
                // task, the user or a cancelled close, knows whether to hide the window
                // off-screen.
                _HideStatusAutomatically = pHideAutomatically;
                ManageStatusWindowStateAndVisibility(WindowState.Normal);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// __(TGC= Rende la pagina invisibile)
        /// </summary>
        public void HideMe()
        {
            try
            {
                // Forces the hide flag on, so this minimize and all later ones move the window
                // off-screen until ShowMe(false) clears the flag.
                _HideStatusAutomatically = true;
                ManageStatusWindowStateAndVisibility(WindowState.Minimized);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Public api
    }
}

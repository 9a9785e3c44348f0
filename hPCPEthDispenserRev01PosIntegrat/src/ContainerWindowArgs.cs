using syriRo.Dispenser;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Классов для передачи аргументов в моальное окно
    /// </summary>
    public class ContainerWindowArgs : INotifyPropertyChanged
    {
        /// <summary>
        /// Ссылка на пользовательский контрол-заставку демоверсии
        /// </summary>
        private UserControl _UserControl;

        /// <summary>
        /// Ссылка на объект драйвера ТРК
        /// </summary>
        private SAETPCPRev1Dispenser _Drv;

        /// <summary>
        /// Признак отображения фона окна ввода пароля
        /// </summary>
        private bool _IsIntegratorInvisible;

        public ContainerWindowArgs()
        {
        }

        /// <summary>
        /// pUserControl is required by wContainerWindow. pDrv may be null unless the control is
        /// DispenserStatusUC, whose setup uses the driver directly.
        /// </summary>
        public ContainerWindowArgs(UserControl pUserControl, SAETPCPRev1Dispenser pDrv, bool pIsIntegratorInvisible = false)
        {
            UserControl = pUserControl;
            Drv = pDrv;
            IsIntegratorInvisible = pIsIntegratorInvisible;
        }

        /// <summary>
        /// Ссылка на пользовательский контрол-заставку демоверсии
        /// </summary>
        public UserControl UserControl
        {
            get { return _UserControl; }
            set
            {
                // Compared by reference, so a different control instance always notifies, and
                // setting null clears the control and still notifies once.
                if (value != _UserControl)
                {
                    _UserControl = value;
                    // This string must match the property name exactly, or bound views will not
                    // refresh.
                    OnPropertyChanged("UserControl");
                }
            }
        }

        /// <summary>
        /// Получение и установка ссылки на объект драйвера ТРК
        /// </summary>
        public SAETPCPRev1Dispenser Drv
        {
            get { return _Drv; }
            set
            {
                // Skips the event when the same driver is assigned again, so bindings are not
                // refreshed for no change.
                if (value != _Drv)
                {
                    _Drv = value;
                    OnPropertyChanged("Drv");
                }
            }
        }

        /// <summary>
        /// Получение и установка признака отображения фона окна ввода пароля
        /// </summary>
        public bool IsIntegratorInvisible
        {
            get { return _IsIntegratorInvisible; }
            set
            {
                // The equality guard stops repeated assignments of the same flag from raising
                // events, which also ends two-way binding echo.
                if (value != _IsIntegratorInvisible)
                {
                    _IsIntegratorInvisible = value;
                    OnPropertyChanged("IsIntegratorInvisible");
                }
            }
        }

        /// <summary>
        /// Обработчик события изменения значения свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Метод, вызывающий событие об изменении значения определенного свойства
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            // The event is null when nothing has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
    }
}

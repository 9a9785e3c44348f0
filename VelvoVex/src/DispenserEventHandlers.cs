/*
 * Declares thirteen event delegate types, each taking the sender and one typed argument object.
 * The first six cover dispensing-queue elements being changed, terminated, started, sent, excluded
 * or added. The other seven match the argument classes for a failed formula control, a mode
 * change, an alarm, a failed connection, a confirmation, a communication error and
 * control-and-dispense.
 */
namespace VelvoVex
{
    /// <summary>Handlers of the dispenser, queue and communication events.</summary>
    public delegate void DispensingQueueElementGenericChangedEventHendler(object sender, DispensingQueueElementGenericChangedEventArgs e);
    public delegate void DispensingQueueElementTerminatedEventHendler(object sender, DispensingQueueElementTerminatedEventArgs e);
    public delegate void DispensingQueueElementStartingEventHendler(object sender, DispensingQueueElementStartingEventArgs e);
    public delegate void DispensingQueueElementSendingEventHendler(object sender, DispensingQueueElementSendingEventArgs e);
    public delegate void DispensingQueueElementExcludedEventHendler(object sender, DispensingQueueElementExcludedEventArgs e);
    public delegate void DispensingQueueElementAddingEventHendler(object sender, DispensingQueueElementAddingEventArgs e);
    /// <summary>
    /// A handler of this delegate answers through DispensigFormulaControlFailedEventArgs.Result,
    /// which is Cancel unless the handler changes it.
    /// </summary>
    public delegate void DispensigFormulaControlFailedEventHandler(object sender, DispensigFormulaControlFailedEventArgs e);
    public delegate void DispenserModeChangedEventHandler(object sender, DispenserModeChangedEventArgs e);
    public delegate void DispenserInAlarmEventHandler(object sender, DispenserInAlarmEventArgs e);
    public delegate void ConnectionFailedEventHandler(object sender, ConnectionFailedEventArgs e);
    public delegate void ConfirmRequestEventHandler(object sender, ConfirmRequestEventArgs e);
    public delegate void CommunicationErrorEventHandler(object sender, CommunicationErrorEventArgs e);
    public delegate void ControlAndDispenseFormulaEventHandler(object sender, ControlAndDispenseFormulaEventArgs e);
}

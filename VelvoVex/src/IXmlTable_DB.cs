/*
 * Delegate types for events, each following the standard .NET handler shape of sender plus an
 * EventArgs or a dedicated args class.
 */
using System;
using System.Xml.Serialization;

using System.Windows.Forms;
namespace VelvoVex {
    /// <summary>
    /// Takes plain EventArgs, so handlers receive no extra data;
    /// StartDispensingAfterReadCanSensorEventHandler is the other delegate of this form.
    /// </summary>
    public delegate void ManagePLCButtonPressedEventHandler(object sender, EventArgs e);

    public delegate void OverDispensedEventHandler(object sender, OverDispensedEventArgs e);
    public delegate void PlaceCanEventHandler(object sender, PlaceCanEventArgs e);
    public delegate void SharedCanisterRequestEventHandler(object sender, SharedCanisterRequestEventArgs e);
    public delegate void SharedCanisterSendNeededEventHandler(object sender, SharedCanisterSendNeededEventArgs e);
    public delegate void SlaveConnectionChangedEventHandler(object sender, SlaveConnectionChangedEventArgs e);
    public delegate void StartDispensingAfterReadCanSensorEventHandler(object sender, EventArgs e);
    public delegate void StartingTerminatedDispensingEventHandler(object sender, StartingTerminatedDispensingEventArgs e);
    public delegate void StatusRefreshedEventHandler(object sender, StatusRefreshedEventArgs e);
    public delegate void SteadyWeightRequestEventHandler(object sender, SteadyWeightRequestEventArgs e);

}

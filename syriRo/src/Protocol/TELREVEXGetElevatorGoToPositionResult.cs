namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the elevator position layout.
	/// </summary>
	public class TELREVEXGetElevatorGoToPositionResult : TELREVEXWriteElevatorGoToPositionArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetElevatorGoToPositionResult() : base() { }
#endregion
	}
}

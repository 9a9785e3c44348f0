namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the pump speed layout.
	/// </summary>
	public class TELREVEXGetPumpManualSpeedResult : TELREVEXWritePumpManualSpeedArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetPumpManualSpeedResult() : base() { }
#endregion
	}
}

namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the write layout of its base area.
	/// </summary>
	public class TELREVEXGetPumpsManualCommandsControlWordResult : TELREVEXWritePumpsManualCommandsControlWordArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetPumpsManualCommandsControlWordResult() : base() { }
#endregion
	}
}

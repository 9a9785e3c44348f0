namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the write layout of its base.
	/// </summary>
	public class TELREVEXGetCommandsControlWordResult : TELREVEXWriteCommandsControlWordArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetCommandsControlWordResult() : base() { }
#endregion
	}
}

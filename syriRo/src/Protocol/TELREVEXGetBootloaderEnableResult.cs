namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the bootloader address layout.
	/// </summary>
	public class TELREVEXGetBootloaderEnableResult : TELREVEXWriteBootloaderEnableArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetBootloaderEnableResult() : base() { }
#endregion
	}
}

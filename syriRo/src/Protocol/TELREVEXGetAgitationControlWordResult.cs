namespace syriRo.Protocol
{
	/// <summary>
	/// Read result that reuses the agitation control word layout.
	/// </summary>
	public class TELREVEXGetAgitationControlWordResult : TELREVEXWriteAgitationControlWordArgs
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXGetAgitationControlWordResult() : base() { }
#endregion
	}
}

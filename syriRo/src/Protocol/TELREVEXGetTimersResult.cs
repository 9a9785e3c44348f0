/*
 * Get-timers result type that reuses the write-timers area layout unchanged.
 */
namespace syriRo.Protocol
{
	public class TELREVEXGetTimersResult : TELREVEXWriteTimersArgs
	{

		#region Class init

		public TELREVEXGetTimersResult()
		{
		}

		#endregion

	}
}

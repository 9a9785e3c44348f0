/*
 * Presents a lost-connection prompt and records the user's choice. The constructor keeps the given
 * SynchronizationContext and calls Initialize, which builds the message and the two commands; each
 * command stores its outcome in Result and then asks to close.
 */
using System;
using System.Threading;
using System.Windows.Input;

using syriRo.ViewModels;
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;


namespace hPCPEthDispenserRev01PosIntegrator
{
	public class TELREVEXManageConnectionLostVM : BaseCloseablePageVM<E_TELREVEXManageConnectionLostVMResult>
	{
		#region Construction
		public TELREVEXManageConnectionLostVM(SynchronizationContext pSynchronizationContext)
		{
			try
			{
				_SynchronizationContext = pSynchronizationContext;

				Initialize();
			}
			catch (Exception Exc)
			{
				// Rethrown, so construction fails instead of yielding an object without commands
				// or message.
				_Log.Error("Runtime error", Exc);
				throw;
			}
		}
		#endregion Construction

		#region Fields
		private SynchronizationContext _SynchronizationContext;
		private string _Message = "";
		#endregion Fields

		#region Properties
		public string Message
		{
			get { return _Message; }
		}

		public ICommand TryToRestoreCommand { get; set; }
		public ICommand UndoCommand { get; set; }

		public override string WindowTitle
		{
			get { return Resources.Warning; }
		}
		#endregion Properties

		#region Methods
		private void Initialize()
		{
			try
			{
				TryToRestoreCommand = new BaseCommandRelay(
					( ) =>
					{
						// Result is set before OnCloseRequired, so the outcome is already in place
						// when the close is handled.
						Result = E_TELREVEXManageConnectionLostVMResult.TryToRestore;
						OnCloseRequired();
					});

				UndoCommand = new BaseCommandRelay(
					( ) =>
					{
						Result = E_TELREVEXManageConnectionLostVMResult.Undo;
						OnCloseRequired();
					});

				// Set only here, with no change notification: the problem text, a period, a blank
				// line, then the restore question with a question mark.
				_Message = Resources.ConnectionProblemDetected + ".\r\n\r\n" + Resources.TryToRestore + "?";
			}
			catch (Exception Exc)
			{
				_Log.Error("Runtime error", Exc);
				throw;
			}
		}
		#endregion Methods
	}
}

using velveVex;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using hSharedStringsPCL.Properties;
using System.Net.NetworkInformation;

namespace hWPFControls
{
	/// <summary>
	/// Logica di interazione per IPAddressUC.xaml
	/// </summary>
	public partial class IPAddressUC : UserControl
	{
		// ***************** PRIVATE FIELDS
		private static ILog									_Log = null;
		/// <summary>
		/// Cleared after Enter or Tab and after each automatic move, so the key-up that follows
		/// cannot move focus a second time. Any other key-down sets it again.
		/// </summary>
		private	bool										_ChangeUCFocusEnabled = true;
		/// <summary>
		/// Raised while RefreshIPAddress writes IPAddressStr and IPAddressByteArray, so their
		/// change callbacks do not write the same values back into the boxes. Being static, it is
		/// shared by every instance.
		/// </summary>
		private static bool									_IsManagingIPInternally = false;
		/// <summary>
		/// Raised while IPAddressStrChanged or IPAddressBytesChanged writes the four boxes, so
		/// their TextChanged does not check a mix of old and new parts; the check then runs once
		/// on the whole value.
		/// </summary>
		private bool										_IsWritingBoxes = false;
		private bool										_IsRefreshPending = false;

		// ***************** PUBLIC FIELDS
		public static readonly DependencyProperty			IPAddressStrProperty = DependencyProperty.Register("IPAddressStr", typeof(string),
			typeof(IPAddressUC), new PropertyMetadata("0.0.0.0", new PropertyChangedCallback(IPAddressStrChanged)));
		public static readonly DependencyProperty			IPAddressByteArrayProperty = DependencyProperty.Register("IPAddressByteArray", typeof(byte[]),
			typeof(IPAddressUC), new PropertyMetadata(new byte[4], new PropertyChangedCallback(IPAddressBytesChanged)));
		public static readonly DependencyProperty			IsSubnetProperty = DependencyProperty.Register("IsSubnet", typeof(bool),
			typeof(IPAddressUC), new PropertyMetadata(false));
		public static readonly DependencyProperty			IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool),
			typeof(IPAddressUC), new PropertyMetadata(false));
		public static readonly DependencyProperty			IsEmptyIPValidProperty = DependencyProperty.Register("IsEmptyIPValid", typeof(bool),
			typeof(IPAddressUC), new PropertyMetadata(true));
		public static readonly DependencyProperty			AdviseIfWrongSubnetElementProperty = DependencyProperty.Register("AdviseIfWrongSubnetElement", typeof(bool),
			typeof(IPAddressUC), new PropertyMetadata(true));

		// ************* PUBLIC PROPERTIES
		public string IPAddressStr
		{
			get { return (string)GetValue(IPAddressStrProperty); }
			set { SetValue(IPAddressStrProperty, value); }
		}
		private static void IPAddressStrChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				if(e.NewValue != null && e.NewValue is string)
				{
					IPAddressUC myCasted				= (IPAddressUC)d;
					if(!_IsManagingIPInternally)
					{
						// Empty parts are dropped, so "10..0.0.1" still gives four parts. Any
						// other part count clears all four boxes. Parts are not range-checked
						// here; if any box text changed, RefreshIPAddress runs once after all
						// four boxes are written.
						string[] vals					= e.NewValue.ToString().Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);

						myCasted._IsWritingBoxes		= true;
						myCasted._IsRefreshPending		= false;
						try
						{
							if(vals != null && vals.Length == 4)
							{
								myCasted.UC1.Text		= vals[0];
								myCasted.UC2.Text		= vals[1];
								myCasted.UC3.Text		= vals[2];
								myCasted.UC4.Text		= vals[3];
							}
							else
							{
								myCasted.UC1.Text		= "";
								myCasted.UC2.Text		= "";
								myCasted.UC3.Text		= "";
								myCasted.UC4.Text		= "";
							}
						}
						finally
						{
							myCasted._IsWritingBoxes	= false;
						}
						if(myCasted._IsRefreshPending)
						{
							myCasted._IsRefreshPending	= false;
							myCasted.RefreshIPAddress();
						}
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		public byte[] IPAddressByteArray
		{
			get { return (byte[])GetValue(IPAddressByteArrayProperty); }
			set { SetValue(IPAddressByteArrayProperty, value); }
		}
		private static void IPAddressBytesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Arrays that are null or not exactly four bytes long are ignored, and the boxes
				// keep their text.
				if(e.NewValue != null && e.NewValue is byte[] && ((byte[])e.NewValue).Length == 4)
				{
					IPAddressUC myCasted				= (IPAddressUC)d;
					if(!_IsManagingIPInternally)
					{
						byte[] vals						= (byte[])e.NewValue;
						myCasted._IsWritingBoxes		= true;
						myCasted._IsRefreshPending		= false;
						try
						{
							myCasted.UC1.Text			= vals[0].ToString();
							myCasted.UC2.Text			= vals[1].ToString();
							myCasted.UC3.Text			= vals[2].ToString();
							myCasted.UC4.Text			= vals[3].ToString();
						}
						finally
						{
							myCasted._IsWritingBoxes	= false;
						}
						if(myCasted._IsRefreshPending)
						{
							myCasted._IsRefreshPending	= false;
							myCasted.RefreshIPAddress();
						}
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		public bool IsSubnet
		{
			get { return (bool)GetValue(IsSubnetProperty); }
			set { SetValue(IsSubnetProperty, value); }
		}
		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			set { SetValue(IsValidProperty, value); }
		}
		public bool IsEmptyIPValid
		{
			get { return (bool)GetValue(IsEmptyIPValidProperty); }
			set { SetValue(IsEmptyIPValidProperty, value); }
		}
		public bool AdviseIfWrongSubnetElement
		{
			get { return (bool)GetValue(AdviseIfWrongSubnetElementProperty); }
			set { SetValue(AdviseIfWrongSubnetElementProperty, value); }
		}

		// ************************ CONSTRUCTOR
		/// <summary>Constructor</summary>
		public IPAddressUC()
		{
			InitializeComponent();

			_Log								= LogManager.GetLogger(this.GetType().Name);
		}

		private void UC_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				UCTextBox myCtrl				= sender as UCTextBox;

				// Effettua il controllo del valore
				int iNum						= 0;
				string sNum						= "";
				bool bChanging					= false;
				try
				{
					byte myByte					= 0;
					// Strips leading zeros, so "007" becomes "7". Text that is not a byte throws
					// here and is left to the checks below.
					myByte						= byte.Parse(myCtrl.Text);
					if(!myByte.ToString().Equals(myCtrl.Text))
						myCtrl.Text				= myByte.ToString();
				}
				catch
				{
				}
				// Only non-empty text is clamped and can move focus on. Moving needs exactly three
				// characters, so once "007" is shortened to "7" focus stays.
				if(!String.IsNullOrEmpty(myCtrl.Text))
				{
					try
					{
						// Non-numeric or overflowing text becomes "1". Below 0 becomes "0" and
						// above 255 becomes "255", e.g. "300" becomes "255".
						iNum						= int.Parse(myCtrl.Text);
					}
					catch
					{
						sNum						= "1";
						bChanging					= true;
					}
					if(iNum < 0)
					{
						sNum						= "0";
						bChanging					= true;
					}
					else if(iNum > 255)
					{
						sNum						= "255";
						bChanging					= true;
					}
					if(bChanging)
						myCtrl.Text					= sNum;

					// Passa il focus all'elemento successivo se sono stati digitati 3 caratteri
					MoveFocusOnNextUC(myCtrl, true);
				}

				// Aggiorna la proprietà dell'IP in formato stringa
				RefreshIPAddress();
			}
			catch(Exception ex)
			{
				// Errors in the key handlers are shown to the user in a message box rather than
				// logged.
				MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private void UC_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// Se è il pulsante di RETURN il focus viene cambiato dall'uscita del focus sul textbox e non sul keydown
				if(e.Key == Key.Enter || e.Key == Key.Tab)
				{
					// Enter and Tab leave focus to normal navigation, so the matching key-up must
					// not also move it.
					_ChangeUCFocusEnabled		= false;
				}
				else
				{
					_ChangeUCFocusEnabled		= true;

					UCTextBox myCtrl			= sender as UCTextBox;

					// Controllo digitazione punto
					if(e.Key == Key.Decimal || e.Key == Key.OemPeriod || e.Key == Key.Space)
					{
						MoveFocusOnNextUC(myCtrl);
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private void UC_TextChanged(object sender, TextChangedEventArgs e)
		{
			if(_IsWritingBoxes)
				_IsRefreshPending		= true;
			else
				RefreshIPAddress();
		}

		// ************************************************** FUNZIONI
		/// <summary>
		/// Passa il focus alla prossima text box in caso di ip da inserire. Di default il controllo della lunghezza è a FALSE
		/// </summary>
		/// <param name="pSender">Sender del controllo</param>
		private void MoveFocusOnNextUC(UCTextBox pSender)
		{
			MoveFocusOnNextUC(pSender, false);
		}
		/// <summary>
		/// Passa il focus alla prossima text box in caso di ip da inserire
		/// </summary>
		/// <param name="pSender">Sender del controllo</param>
		/// <param name="pCheckLenght">Effettua la verifica della lunghezza</param>
		private void MoveFocusOnNextUC(UCTextBox pSender, bool pCheckLenght)
		{
			try
			{
				// && binds tighter than ||, so this passes when no length check is asked for or
				// when the text has exactly three characters.
				if(!pCheckLenght || pCheckLenght && pSender.Text.Length == 3)
				{
					bool myIsFocusChangeEnabled	= true;
					try
					{
						// In subnet mode a single octet outside the allowed mask values keeps
						// focus in the box. Text that fails byte.Parse is swallowed and focus
						// still moves.
						if(IsSubnet)
						{
							byte myCurrent		= byte.Parse(pSender.Text);
							if(!IsValidByteArrayForSubnet(new byte[] { myCurrent }) && AdviseIfWrongSubnetElement)
							{
								MessageBox.Show(string.Format("{0} {1}\r\n{2}", hSharedStringsPCL.Properties.Resources.YouEnteredAnInvalidSubnetMask, hSharedStringsPCL.Properties.Resources.TheSubnetMaskHasToBeContiguos,
									hSharedStringsPCL.Properties.Resources.PleaseEnterAValidMask), hSharedStringsPCL.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
								myIsFocusChangeEnabled = false;
							}
						}
					}
					catch
					{
					}
					if(myIsFocusChangeEnabled && _ChangeUCFocusEnabled)
					{
						// UC4 is the last box, so focus never moves on from it.
						_ChangeUCFocusEnabled		= false;
						if(pSender.Name.Equals("UC1"))
						{
							UC2.Focus();
						}
						else if(pSender.Name.Equals("UC2"))
						{
							UC3.Focus();
						}
						else if(pSender.Name.Equals("UC3"))
						{
							UC4.Focus();
						}
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>
		/// Aggiorna l'ip in formato stringa in base ai dati degli UC contenuti
		/// </summary>
		private void RefreshIPAddress()
		{
			try
			{
				_IsManagingIPInternally							=true;
				
				// Empty boxes still produce the separators, so four empty boxes give "...".
				IPAddressStr									= string.Format("{0}.{1}.{2}.{3}", UC1.Text, UC2.Text, UC3.Text, UC4.Text);

                // An entirely empty entry takes its validity from IsEmptyIPValid.
                if (IPAddressStr.Equals("..."))
                {
                    IsValid														= IsEmptyIPValid;
                }
                else if (!string.IsNullOrEmpty(UC1.Text) && !string.IsNullOrEmpty(UC2.Text) &&
						!string.IsNullOrEmpty(UC3.Text) && !string.IsNullOrEmpty(UC4.Text))
				{
					if(IsSubnet)
					{
						IsValid													= IsValidSubnet();
					}
					else
					{
						// IPAddressByteArray is written here only when all four boxes are filled;
						// in subnet mode only IsValidSubnet writes it. Otherwise it keeps its last
						// value. Text that byte.Parse rejects throws, the error is logged, and
						// IsValid keeps its last value.
						IPAddressByteArray										= new byte[]{ byte.Parse(UC1.Text), byte.Parse(UC2.Text), byte.Parse(UC3.Text), byte.Parse(UC4.Text)};
						IsValid													= true;
					}
				}
				else
				{
					IsValid														= false;
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}

			// Reset outside the try, so the flag is lowered even after a logged error.
			_IsManagingIPInternally											= false;
		}
		/// <summary>
		/// Restituisce VERO se l'ip attuale può essere tradotta in formato di subnet
		/// </summary>
		/// <returns>TRUE solo in caso di subnet valida</returns>
		private bool IsValidSubnet()
		{
			bool bResult													= false;
			try
			{
				byte[] myIpArray											= new byte[4];
				byte first													= byte.Parse(UC1.Text);
				byte second													= byte.Parse(UC2.Text);
				byte third													= byte.Parse(UC3.Text);
				byte fourth													= byte.Parse(UC4.Text);
				myIpArray													= new byte[]{first, second, third, fourth};
				// Primo controllo generale di validità di ogni numero come elemento di subnet
				bResult														= IsValidByteArrayForSubnet(myIpArray);
				// Verifica di validità di mascheratura di subnet
				if(bResult)
				{
					// Primo numero a 255
					if(first == 255)
					{
						if(fourth != 255)
						{
							bool bZeroMandatoryNext	= false;
							foreach(byte myByte in myIpArray)
							{
								if(bZeroMandatoryNext && !myByte.Equals(0))
								{
									bResult			= false;
								}
								if(bResult && !myByte.Equals(byte.MaxValue))
								{
									bZeroMandatoryNext = true;
								}
							}
							if(bResult)
								IPAddressByteArray	= myIpArray;
							else if(AdviseIfWrongSubnetElement)
							{
								MessageBox.Show(string.Format("{0} {1}\r\n{2}", hSharedStringsPCL.Properties.Resources.YouEnteredAnInvalidSubnetMask, hSharedStringsPCL.Properties.Resources.TheSubnetMaskHasToBeContiguos,
									hSharedStringsPCL.Properties.Resources.PleaseEnterAValidMask), hSharedStringsPCL.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
							}
						}
						else if(AdviseIfWrongSubnetElement)
						{
							MessageBox.Show(string.Format("{0} {1}\r\n{2}", hSharedStringsPCL.Properties.Resources.YouEnteredAnInvalidSubnetMask, hSharedStringsPCL.Properties.Resources.TheSubnetMaskHasToBeContiguos,
								hSharedStringsPCL.Properties.Resources.PleaseEnterAValidMask), hSharedStringsPCL.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
						}
					}
					else if(AdviseIfWrongSubnetElement)
					{
						MessageBox.Show(string.Format("{0} {1}\r\n{2}", hSharedStringsPCL.Properties.Resources.YouEnteredAnInvalidSubnetMask, hSharedStringsPCL.Properties.Resources.TheSubnetMaskHasToBeContiguos,
							hSharedStringsPCL.Properties.Resources.PleaseEnterAValidMask), hSharedStringsPCL.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
				bResult														= false;
			}
			return bResult;
		}
		/// <summary>
		/// Restituisce VERO se l'array passato come parametro contiene il valore corretto per un valore di subnet
		/// </summary>
		/// <param name="pArray">Array</param>
		/// <returns>TRUE solo in caso di array corretto per subnet</returns>
		private bool IsValidByteArrayForSubnet(byte[] pArray)
		{
			bool bResult													= false;
			try
			{
				// A null array yields false. An empty array yields true, since All over no items
				// is true.
				if(pArray != null)
				{
					// Verifica che ogni valore sia ammesso per una subnet
					bResult													= pArray.All(item => item.Equals(0) || item.Equals(128) || 
						item.Equals(192) || item.Equals(224) || item.Equals(240) || item.Equals(248) || item.Equals(252) || item.Equals(255));
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
				bResult														= false;
			}
			return bResult;
		}

		/// <summary>
		/// Logga i dati a display
		/// </summary>
		/// <param name="pText"></param>
		private void LogOnConsole(string pText)
		{
		}
	}
}

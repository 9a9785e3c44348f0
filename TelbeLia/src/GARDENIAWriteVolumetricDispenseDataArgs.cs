/*
 * Holds per-component dispense data for up to 10 components and splits it into numbered write
 * areas. There are three for GARDENIA, with starting addresses from GetGARDENIAAddress, and two
 * for TELREVEX, where ToMPUSBWriteAreaArgs looks up its own address and size. Each int overload
 * checks the index and casts it to the matching enum overload, which does the work.
 * ToDispenseCount works out how many components are still to go from CurrentComp,
 * NumberOfComponents and PumpRunningCount.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	/// <summary>
	/// Per-component data for a volumetric dispense of up to 10 components. It is split into 3 GARDENIA
	/// areas or 2 TELREVEX areas. All arrays must keep 10 entries, because the serializers always loop
	/// over 10.
	/// </summary>
	public class GARDENIAWriteVolumetricDispenseDataArgs
	{

		/// <summary>
		/// These are public static fields that are not readonly. They are shared by every instance,
		/// and changing one changes the range checks in the int overloads.
		/// </summary>
		public static int GARDENIAMemoryWordAreasCount = 3;
		public static int TELREVEXWriteAreaCount = 2;

		private int _NumberOfComponents;
		/// <summary>
		/// The three-argument constructor fills all 10 slots, so the serializers never meet a null
		/// control word unless the array is replaced through the setter.
		/// </summary>
		private GARDENIAVolumetricCompControlWord[] _CompControlWord = new GARDENIAVolumetricCompControlWord[10];
		private int[] _Steps = new int[10];
		private int[] _SuckBackWaitingTime = new int[10];
		private int[] _SuckBackSteps = new int[10];
		private int[] _SuckBackSpeed = new int[10];
		private int[] _FormulaIndex = new int[10];
		private int[] _OriginaFormulaIndex = new int[10];
		private int[] _MultiCanisterIndex = new int[10];
		private double[] _ExpectedMl = new double[10];
		private int _BoardIndex;
		private int _CurrentComp;
		private int _PumpRunningCount;
		private int _CurrentMaxSimultaneous = -1;


		/// <summary>
		/// Every constructor chains down to the three-argument one, which is the only place the
		/// control words are created. The parameterless form means board 0 and 0 components.
		/// </summary>
		public GARDENIAWriteVolumetricDispenseDataArgs() :
			this(0)
		{ }

		public GARDENIAWriteVolumetricDispenseDataArgs(int pBoardIndex) :
			this(pBoardIndex, 0)
		{

		}

		public GARDENIAWriteVolumetricDispenseDataArgs(int pBoardIndex, int pNumberOfComponents)
		{
			try
			{
				// This is assigned to the field, so the 0..10 clamp of the NumberOfComponents
				// setter does not apply to this argument.
				_NumberOfComponents = pNumberOfComponents;
				_BoardIndex = pBoardIndex;
				for (int wInd = 0; wInd < 10; wInd++)
				{
					_CompControlWord[wInd] = new GARDENIAVolumetricCompControlWord();
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public int NumberOfComponents
		{
			get
			{
				return _NumberOfComponents;
			}
			set
			{
				// Setting -3 stores 0, and setting 15 stores 10. The count also fills the single
				// byte 0 of TELREVEX area 0.
				_NumberOfComponents = value;
				if (_NumberOfComponents < 0)
				{
					_NumberOfComponents = 0;
				}
				if (_NumberOfComponents > 10)
				{
					_NumberOfComponents = 10;
				}
			}
		}

		public GARDENIAVolumetricCompControlWord[] CompControlWord
		{
			get
			{
				return _CompControlWord;
			}
			set
			{
				_CompControlWord = value;
			}
		}

		public int[] Steps
		{
			get
			{
				return _Steps;
			}
			set
			{
				_Steps = value;
			}
		}

		public int[] SuckBackWaitingTime
		{
			get
			{
				return _SuckBackWaitingTime;
			}
			set
			{
				_SuckBackWaitingTime = value;
			}
		}

		public int[] SuckBackSteps
		{
			get
			{
				return _SuckBackSteps;
			}
			set
			{
				_SuckBackSteps = value;
			}
		}

		public int[] SuckBackSpeed
		{
			get
			{
				return _SuckBackSpeed;
			}
			set
			{
				_SuckBackSpeed = value;
			}
		}

		public int[] FormulaIndex
		{
			get
			{
				return _FormulaIndex;
			}
			set
			{
				_FormulaIndex = value;
			}
		}

		public int[] OriginaFormulaIndex
		{
			get
			{
				return _OriginaFormulaIndex;
			}
			set
			{
				_OriginaFormulaIndex = value;
			}
		}

		public int[] MultiCanisterIndex
		{
			get
			{
				return _MultiCanisterIndex;
			}
			set
			{
				_MultiCanisterIndex = value;
			}
		}

		public double[] ExpectedMl
		{
			get
			{
				return _ExpectedMl;
			}
			set
			{
				_ExpectedMl = value;
			}
		}

		public int BoardIndex
		{
			get
			{
				return _BoardIndex;
			}
			set
			{
				_BoardIndex = value;
			}
		}

		public int CurrentComp
		{
			get
			{
				return _CurrentComp;
			}
			set
			{
				_CurrentComp = value;
			}
		}

		public int PumpRunningCount
		{
			get
			{
				return _PumpRunningCount;
			}
			set
			{
				_PumpRunningCount = value;
			}
		}

		public int CurrentMaxSimultaneous
		{
			get
			{
				return _CurrentMaxSimultaneous;
			}
			set
			{
				_CurrentMaxSimultaneous = value;
			}
		}

		public int ToDispenseCount
		{
			get
			{
				try
				{

					// With CurrentComp at or past NumberOfComponents the result is 0. A negative
					// CurrentComp returns the full count. Otherwise the result is N − C +
					// max(PumpRunningCount, 1) − 1, clamped to 0..N. For example, N=8, C=3 and 2
					// pumps running gives 8−3+2−1 = 6, while 0 running is treated as 1 and gives
					// 5.
					int wResult = 0;
					if (_CurrentComp < _NumberOfComponents)
					{
						wResult = _NumberOfComponents;
						if (_CurrentComp >= 0)
						{
							int wRunningCount = _PumpRunningCount;
							if (wRunningCount <= 0)
							{
								wRunningCount = 1;
							}
							wResult = _NumberOfComponents - _CurrentComp + wRunningCount - 1;
							if (wResult < 0)
							{
								wResult = 0;
							}
							if (wResult > _NumberOfComponents)
							{
								wResult = _NumberOfComponents;
							}
						}

					}

					return wResult;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public MemoryWordList ToGARDENIAMemoryWordList(int pAreaIndex)
		{
			try
			{
				if (pAreaIndex >= 0 && pAreaIndex < GARDENIAMemoryWordAreasCount)
				{
					return ToGARDENIAMemoryWordList((E_GARDENIAVolumetricDispenseWordAreaIndex)pAreaIndex);
				}

				throw new IndexOutOfRangeException();

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MemoryWordList ToGARDENIAMemoryWordList(E_GARDENIAVolumetricDispenseWordAreaIndex pAreaIndex)
		{
			try
			{
				MemoryWordList wResult = new MemoryWordList();
				switch (pAreaIndex)
				{
					case E_GARDENIAVolumetricDispenseWordAreaIndex.ControlWords:
						// One double word for the count plus 10 control words make up the 11 * 2
						// words declared for area 0 at GARDENIA address 9.
						wResult.AddDoubleWord(_NumberOfComponents);
						for (int wInd = 0; wInd < 10; wInd++)
						{
							wResult.AddRange(_CompControlWord[wInd].ToGARDENIAMemoryWordList());
						}
						break;
					case E_GARDENIAVolumetricDispenseWordAreaIndex.StepsAndWaitingTime:
						for (int wInd = 0; wInd < 10; wInd++)
						{
							// The steps sent include the suck-back steps. For example, 1000 steps
							// plus 50 suck-back steps are written as 1050.
							wResult.AddDoubleWord(_Steps[wInd] + _SuckBackSteps[wInd]);
						}
						for (int wInd = 0; wInd < 10; wInd++)
						{
							wResult.AddDoubleWord(_SuckBackWaitingTime[wInd]);
						}
						for (int wInd = 0; wInd < 10; wInd++)
						{
							// Suck-back steps are negated for Reverse, so 50 becomes −50. The
							// three blocks of 10 double words (steps, waiting times, suck-back
							// steps) fill the 60 words declared for area 1.
							if (_CompControlWord[wInd].Direction == E_GARDENIAMotorDirection.Reverse)
							{
								wResult.AddDoubleWord(-_SuckBackSteps[wInd]);
							}
							else
							{
								wResult.AddDoubleWord(_SuckBackSteps[wInd]);
							}
						}

						break;
					case E_GARDENIAVolumetricDispenseWordAreaIndex.SuckBackSpeeds:
						// Ten speeds of one double word each fill the 20 words declared for area 2
						// at address 100.
						for (int wInd = 0; wInd < 10; wInd++)
						{
							wResult.AddDoubleWord(_SuckBackSpeed[wInd]);
						}
						break;
				}
				// An enum value outside the three cases returns an empty list instead of throwing,
				// unlike GetGARDENIAAddress.
				return wResult;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs(int pAreaIndex)
		{
			try
			{
				// The check uses GARDENIAMemoryWordAreasCount, which is 3, while only 2 TELREVEX areas
				// exist. Index 2 goes on to GetTELREVEXAddress, which throws IndexOutOfRangeException.
				if (pAreaIndex >= 0 && pAreaIndex < GARDENIAMemoryWordAreasCount)
				{
					return ToMPUSBWriteAreaArgs((E_TELREVEXVolumetricDispenseWordAreaIndex)pAreaIndex);
				}

				throw new IndexOutOfRangeException();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs(E_TELREVEXVolumetricDispenseWordAreaIndex pAreaIndex)
		{
			try
			{
				// The buffer is sized by GetTELREVEXAddress. Its default case throws for an
				// unknown area before any byte is set.
				MPUSBAreaAddressDefinition wAddress = GetTELREVEXAddress(pAreaIndex);
				MPUSBWriteAreaArgs wResult = new MPUSBWriteAreaArgs(wAddress.StartingAddress, wAddress.NOfBytes);
				switch (pAreaIndex)
				{
					case E_TELREVEXVolumetricDispenseWordAreaIndex.ControlWordsAndSteps:
						// The cast keeps only the low 8 bits, which is enough for a count clamped
						// to 0..10 by the setter.
						wResult.ByteArray[0] = (byte)_NumberOfComponents;
						for (int wInd = 0; wInd < 10; wInd++)
						{
							// Each component takes 7 bytes: a 3-byte control word, then 4 bytes of
							// steps plus suck-back steps. Component 2 starts at byte 1+14 = 15
							// with its steps at bytes 18–21. Component 9 ends at byte 70, the last
							// of the 71.
							wResult.SetIntInSubByteArray(_CompControlWord[wInd].ToMPUSBControlWord(), 1 + wInd * 7, 3);
							wResult.SetIntInSubByteArray(_Steps[wInd] + _SuckBackSteps[wInd], 4 + wInd * 7, 4);
						}
						break;
					case E_TELREVEXVolumetricDispenseWordAreaIndex.SuckBackInfo:
						for (int wInd = 0; wInd < 10; wInd++)
						{
							// Each component takes 10 bytes: 4 for the waiting time, 4 for the
							// signed suck-back steps and 2 for the speed. Component 9 uses bytes
							// 90–99 of the 100.
							wResult.SetIntInSubByteArray(_SuckBackWaitingTime[wInd], wInd * 10, 4);
							if (_CompControlWord[wInd].Direction == E_GARDENIAMotorDirection.Reverse)
							{
								wResult.SetIntInSubByteArray(-_SuckBackSteps[wInd], 4 + wInd * 10, 4);
							}
							else
							{
								wResult.SetIntInSubByteArray(_SuckBackSteps[wInd], 4 + wInd * 10, 4);
							}
							// Over TELREVEX the speed gets only 2 bytes, while GARDENIA gives it a
							// full double word.
							wResult.SetIntInSubByteArray(_SuckBackSpeed[wInd], 8 + wInd * 10, 2);
						}
						break;
				}

				return wResult;

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public GetGARDENIAAddressResult GetGARDENIAAddress(int pAreaIndex)
		{
			try
			{
				// The same count of 3 bounds this check as in ToGARDENIAMemoryWordList, so
				// matching indices give matching address and data.
				if (pAreaIndex >= 0 && pAreaIndex < GARDENIAMemoryWordAreasCount)
				{
					return GetGARDENIAAddress((E_GARDENIAVolumetricDispenseWordAreaIndex)pAreaIndex);
				}

				throw new IndexOutOfRangeException();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public GetGARDENIAAddressResult GetGARDENIAAddress(E_GARDENIAVolumetricDispenseWordAreaIndex pAreaIndex)
		{
			try
			{
				GetGARDENIAAddressResult wResult;
				switch (pAreaIndex)
				{
					case E_GARDENIAVolumetricDispenseWordAreaIndex.ControlWords:
						// Each pair is the GARDENIA start address and the word count. For example, area
						// 1 spans 3 arrays × 10 components × 2 words, which is 60 words from
						// address 30.
						wResult = new GetGARDENIAAddressResult(9, 11 * 2);
						break;
					case E_GARDENIAVolumetricDispenseWordAreaIndex.StepsAndWaitingTime:
						wResult = new GetGARDENIAAddressResult(30, 3 * 10 * 2);
						break;
					case E_GARDENIAVolumetricDispenseWordAreaIndex.SuckBackSpeeds:
						wResult = new GetGARDENIAAddressResult(100, 10 * 2);
						break;
					default:
						throw new IndexOutOfRangeException();
				}
				return wResult;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBAreaAddressDefinition GetTELREVEXAddress(int pAreaIndex)
		{
			try
			{
				// This overload checks against TELREVEXWriteAreaCount, so only 0 and 1 pass.
				if (pAreaIndex >= 0 && pAreaIndex < TELREVEXWriteAreaCount)
				{
					return GetTELREVEXAddress((E_TELREVEXVolumetricDispenseWordAreaIndex)pAreaIndex);
				}

				throw new IndexOutOfRangeException();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBAreaAddressDefinition GetTELREVEXAddress(E_TELREVEXVolumetricDispenseWordAreaIndex pAreaIndex)
		{
			try
			{
				MPUSBAreaAddressDefinition wResult;
				switch (pAreaIndex)
				{
					case E_TELREVEXVolumetricDispenseWordAreaIndex.ControlWordsAndSteps:
						// 71 bytes is one count byte plus 7 per component. Area 1 below is 10
						// bytes per component, 100 bytes in all.
						wResult = new MPUSBAreaAddressDefinition(21, 10 * 7 + 1);
						break;
					case E_TELREVEXVolumetricDispenseWordAreaIndex.SuckBackInfo:
						wResult = new MPUSBAreaAddressDefinition(143, 10 * 10);
						break;
					default:
						throw new IndexOutOfRangeException();
				}
				return wResult;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

	}

}

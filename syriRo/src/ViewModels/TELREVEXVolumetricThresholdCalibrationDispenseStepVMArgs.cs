/*
 * Holds the parameters of a volumetric threshold calibration dispense step: dispenser, circuit,
 * requested volume, synchronization context, calculated calibration data and repetition count.
 * Each setter stores the value and raises PropertyChanged only when it differs from the current
 * one. TotalToDispenseMl is computed from the volume and the count, so changing either also
 * notifies it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using syriRo.Dispenser;
using syriRo.Protocol;

namespace syriRo.ViewModels
{
	public class TELREVEXVolumetricThresholdCalibrationDispenseStepVMArgs : INotifyPropertyChanged
	{
		#region Properties

		public SAETPCPRev1Dispenser DispenserParent
		{
			get { return _DispenserParent; }
			set
			{
				if (value != _DispenserParent)
				{
					_DispenserParent = value;
					OnPropertyChanged(nameof(DispenserParent));
				}
			}
		}

		public TELREVEXCircuit Circuit
		{
			get { return _Circuit; }
			set
			{
				if (value != _Circuit)
				{
					_Circuit = value;
					OnPropertyChanged(nameof(Circuit));
				}
			}
		}

		public Double RequiredMl
		{
			get { return _RequiredMl; }
			set
			{
				if (value != _RequiredMl)
				{
					_RequiredMl = value;
					OnPropertyChanged(nameof(RequiredMl));
					// TotalToDispenseMl is derived from this value, so it must be notified too or
					// bindings keep the old total.
					OnPropertyChanged(nameof(TotalToDispenseMl));
				}
			}
		}

		public SynchronizationContext SynchronizationContext
		{
			get { return _SynchronizationContext; }
			set
			{
				if (value != _SynchronizationContext)
				{
					_SynchronizationContext = value;
					OnPropertyChanged(nameof(SynchronizationContext));
				}
			}
		}

		public TELREVEXVolumetricCompControlWord CalculatedCalibrationData
		{
			get { return _CalculatedCalibrationData; }
			set
			{
				if (value != _CalculatedCalibrationData)
				{
					_CalculatedCalibrationData = value;
					OnPropertyChanged(nameof(CalculatedCalibrationData));
				}
			}
		}

		#region Repetitions stuffs
		/// <summary>
		/// Starts at 1 so the total equals RequiredMl until a count is set.
		/// </summary>
		int _DispenseRepetitions = 1;
		public int DispenseRepetitions
		{
			get { return _DispenseRepetitions; }
			set
			{
				if (value != _DispenseRepetitions)
				{
					_DispenseRepetitions = value;
					OnPropertyChanged(nameof(DispenseRepetitions));
					// The total also depends on the repetition count, so it is notified here as
					// well.
					OnPropertyChanged(nameof(TotalToDispenseMl));
				}
			}
		}

		public double TotalToDispenseMl
		{
			get
			{
				// For example, 2.5 ml with 4 repetitions gives 10 ml. Zero or negative counts are
				// not checked and give a total of 0 or below.
				return _RequiredMl * _DispenseRepetitions;
			}
		}
		#endregion

		#endregion

		#region INotifyPropertyChanged support

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(String pPropertyName)
		{
			// The null-conditional call makes notifying with no subscribers do nothing.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
		}
		#endregion

		#region Fields

		private SAETPCPRev1Dispenser _DispenserParent;
		private TELREVEXCircuit _Circuit;
		private Double _RequiredMl;
		private SynchronizationContext _SynchronizationContext;
		private TELREVEXVolumetricCompControlWord _CalculatedCalibrationData;

		#endregion
	}

}

/*
 * Copies scale settings three ways: from a VSerialScale into ScaleParameters, from ScaleParameters
 * into a VSerialScale and its Port, and between two ScaleParameters instances. It also creates a
 * new scale of the same concrete type as a selected one, configured with given parameters on a
 * named port. The three copy methods do nothing when either argument is null, and log and then
 * rethrow any exception. The factory uses the second copy method and turns any failure into a null
 * result.
 */
using ZalbeTro;
using ZalbeTro.Scales;
using velveVex;
using System;
using System.Linq;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Utility class
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Log instance
        /// </summary>
        private static ILog _Log = LogManager.GetLogger("hTELREVEXSeqDrvPosIntegratorManagerUtilities");

        /// <summary>
        /// Synchronize parameters from the input scale
        /// </summary>
        /// <param name="pSource"></param>
        /// <param name="pDestination"></param>
        public static void SynchronizeParametersFromScale(VSerialScale pSource, ScaleParameters pDestination)
        {
            try
            {
                // A null argument on either side makes the call a silent no-op. A null Port on the
                // source makes the first assignment throw, and that exception is logged and
                // rethrown.
                if (pSource != null && pDestination != null)
                {
                    pDestination.BaudRate = pSource.Port.BaudRate;
                    pDestination.DataBits = pSource.Port.DataBits;
                    pDestination.Handshake = pSource.Port.Handshake;
                    pDestination.Parity = pSource.Port.Parity;
                    pDestination.StopBits = pSource.Port.StopBits;

                    // Property names differ between the two types: SteadyToleranceWeight maps to
                    // SteadyToleranceG, DefaultSteadyMinTime to SteadyMinTimeMSec,
                    // DefaultSteadyMinCount to SteadyMinCount, and
                    // SteadyInformationFromScaleMinCount to SteadyInformationFromScaleMinCounter.
                    pDestination.SteadyToleranceG = pSource.SteadyToleranceWeight;
                    pDestination.TareToleranceG = pSource.TareToleranceWeight;

                    pDestination.SteadyMinTimeMSec = pSource.DefaultSteadyMinTime;
                    pDestination.SteadyMinCount = pSource.DefaultSteadyMinCount;
                    pDestination.SteadyInformationFromScaleMinCounter = pSource.SteadyInformationFromScaleMinCount;

                    pDestination.AutodetectScaleDigits = pSource.AutodetectScaleDigits;
                    pDestination.ScaleDigits = pSource.ScaleDigits;
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                // If an assignment fails midway, the settings already copied keep their new
                // values. The rethrow lets the caller see the failure.
                throw;
            }
        }
        /// <summary>
        /// Synchronize scale parameters from desired parameters
        /// </summary>
        /// <param name="pSource"></param>
        /// <param name="pDestination"></param>
        public static void SynchronizeScaleParametersFromDesiredParameters(ScaleParameters pSource, VSerialScale pDestination)
        {
            try
            {
                if (pSource != null && pDestination != null)
                {
                    // Same mapping as SynchronizeParametersFromScale, in the opposite direction.
                    // The port settings are written onto the destination's Port object.
                    pDestination.Port.BaudRate = pSource.BaudRate;
                    pDestination.Port.DataBits = pSource.DataBits;
                    pDestination.Port.Handshake = pSource.Handshake;
                    pDestination.Port.Parity = pSource.Parity;
                    pDestination.Port.StopBits = pSource.StopBits;

                    pDestination.SteadyToleranceWeight = pSource.SteadyToleranceG;
                    pDestination.TareToleranceWeight = pSource.TareToleranceG;

                    pDestination.SteadyInformationFromScaleMinCount = pSource.SteadyInformationFromScaleMinCounter;

                    pDestination.DefaultSteadyMinTime = pSource.SteadyMinTimeMSec;
                    pDestination.DefaultSteadyMinCount = pSource.SteadyMinCount;

                    pDestination.AutodetectScaleDigits = pSource.AutodetectScaleDigits;
                    pDestination.ScaleDigits = pSource.ScaleDigits;
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                throw;
            }
        }
        /// <summary>
        /// Synchronize scale parameters
        /// </summary>
        /// <param name="pSource"></param>
        /// <param name="pDestination"></param>
        public static void SynchronizeScaleParameters(ScaleParameters pSource, ScaleParameters pDestination)
        {
            try
            {
                if (pSource != null && pDestination != null)
                {
                    // Copies all twelve settable properties that ScaleParameters declares. The
                    // derived ScaleDigitsEditEnabled and AreAllDefaultData follow from them, and
                    // each destination setter notifies only for values that differ.
                    pDestination.BaudRate = pSource.BaudRate;
                    pDestination.DataBits = pSource.DataBits;
                    pDestination.Handshake = pSource.Handshake;
                    pDestination.Parity = pSource.Parity;
                    pDestination.StopBits = pSource.StopBits;

                    pDestination.SteadyToleranceG = pSource.SteadyToleranceG;
                    pDestination.TareToleranceG = pSource.TareToleranceG;
                    pDestination.SteadyInformationFromScaleMinCounter = pSource.SteadyInformationFromScaleMinCounter;

                    pDestination.SteadyMinTimeMSec = pSource.SteadyMinTimeMSec;
                    pDestination.SteadyMinCount = pSource.SteadyMinCount;

                    pDestination.AutodetectScaleDigits = pSource.AutodetectScaleDigits;
                    pDestination.ScaleDigits = pSource.ScaleDigits;
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                throw;
            }
        }
        /// <summary>
        /// Gets a new instance of a object derived from VSerialScale object
        /// </summary>
        /// <param name="pSelectedScaleSource"></param>
        /// <param name="pComunicationParameters"></param>
        /// <param name="pPortName"></param>
        /// <returns></returns>
        public static VSerialScale GetNewScaleInstance(VSerialScale pSelectedScaleSource, ScaleParameters pComunicationParameters, string pPortName)
        {
            VSerialScale result = null;

            try
            {
                // The new instance matches the concrete type of the selected scale. The chain is
                // checked in order, so the first matching type wins, and a type not in the chain,
                // or a null selection, gives a ManualScale.
                if (pSelectedScaleSource is BacsaBS1100Scale)
                    result = new BacsaBS1100Scale();
                else if (pSelectedScaleSource is MettlerScale)
                    result = new MettlerScale();
                else if (pSelectedScaleSource is RadwagScale)
                    result = new RadwagScale();
                else if (pSelectedScaleSource is SartoriusEntrisScale)
                    result = new SartoriusEntrisScale();
                else if (pSelectedScaleSource is KernScale)
                    result = new KernScale();
                else
                    result = new ManualScale();

                // The port name comes from the argument, not from the source scale. A null
                // parameter set leaves the new scale with its own initial settings and only the
                // port name applied.
                result.Port.PortName = pPortName;

                SynchronizeScaleParametersFromDesiredParameters(pComunicationParameters, result);

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Any failure ends here as a null result, including one the copy method has
                // already logged and rethrown. In that case the error is logged twice, and the
                // caller gets null instead of an exception.
                result = null;
            }

            return result;
        }
    }
}

/*
 * Drives a Mettler Toledo scale over the VSerialScale serial link. Initialization fixes the port
 * framing and the steadiness settings. Each connect writes one extra command line after the port
 * opens. Each received line is parsed for its first number, and steadiness depends on which
 * letters appear in it.
 */
using System;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for Mettler scales
    /// </summary>
    public class MettlerScale : VSerialScale
    {

        public override string ScaleCode { get { return "Mettler Toledo Standard Scale"; } }

        public override string ScaleInfo { get { return "Manage the most part of Mettler Toledo scales\r\nThe default settings are:\r\n Baud rate=9600, Data bit: 7, Parity: Even, Stop bit: 1"; } }

        /// <summary>
        /// Initialize scale driver
        /// </summary>
        protected override void OnInizialize()
        {
            try
            {
                base.OnInizialize();

                _SteadyInformationFromScaleNecessaryThreshold = new Weight(this, 10);
                _SteadyInformationFromScaleAlwaysEnough = false;
                _Port.BaudRate = 9600;
                _Port.Parity = System.IO.Ports.Parity.Even;
                _Port.DataBits = 7;
                _Port.Handshake = System.IO.Ports.Handshake.None;
                _Port.StopBits = System.IO.Ports.StopBits.One;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        protected override void SendConnectionCommands()
        {
            try
            {
                base.SendConnectionCommands();

                // Connect calls this right after opening the port; the open check keeps the write
                // from throwing on a closed port, and the line is terminated with the current end
                // string, giving "SIR\r\n" by default.
                if (Port.IsOpen == true)
                {
                    Port.Write("SIR" + _EndInformationString);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Manage Mettler information
        /// </summary>
        /// <param name="pInfo">'+        0.0 g', 'ES+     142.85 kg', 'ESS    142.85 g'</param>
        /// <returns></returns>
        protected override ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                ProcessNewScaleWeightArgs pResult = base.ManageScaleInformation(pInfo);
                // The test scans the whole line, unit included: 'ESS    142.85 g' parses to 142.85
                // and is steady, while '+        0.0 g' has no S and is not.
                pResult.FromScaleIsSteady = (pInfo.Contains("S") && (!pInfo.Contains("D")) && (!pInfo.Contains("T"))); //the message must contains S, !D and !T ("ES" = unstable, "EST" = errore dato eccezionale di tara)
                return pResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

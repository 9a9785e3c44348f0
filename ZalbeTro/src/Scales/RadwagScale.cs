/*
 * Drives a Radwag scale over the VSerialScale serial link. It sets the port framing at
 * initialization and turns each received line into a weight plus a steadiness flag taken from
 * marker characters.
 */
using System;
using SelbeBex.Statics;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for Radwag scales
    /// </summary>
    public class RadwagScale : VSerialScale
    {

        public override string ScaleCode { get { return "Radwag Scale"; } }

        public override string ScaleInfo { get { return "Manage Radwag scales, tested on Radwag PS6000\r\nThe default settings are:\r\n Baud rate=9600, Data bit: 8, Parity: None, Stop bit: 1"; } }

        /// <summary>
        /// Initialize scale driver
        /// </summary>
        protected override void OnInizialize()
        {
            try
            {
                base.OnInizialize();

                _SteadyInformationFromScaleNecessaryThreshold = new Weight(this, 10);
                // Set true here, where the Kern, Mettler and Sartorius drivers set it false.
                _SteadyInformationFromScaleAlwaysEnough = true;
                _Port.BaudRate = 9600;
                _Port.Parity = System.IO.Ports.Parity.None;
                _Port.DataBits = 8;
                _Port.Handshake = System.IO.Ports.Handshake.None;
                _Port.StopBits = System.IO.Ports.StopBits.One;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Manage Radwag information
        /// </summary>
        /// <param name="pInfo">Radwag has an additional '[' char known only for Radwag PS6000 scales</param>
        /// <returns></returns>
        protected override ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                // Every '[' is removed before the number is parsed, but ScaleCompleteInformation
                // is then reset to the line as it was received.
                ProcessNewScaleWeightArgs pResult = base.ManageScaleInformation(pInfo.Replace("[", ""));
                pResult.ScaleCompleteInformation = pInfo;
                // The line is steady unless it holds '?' or '^': "[   12.34 g" parses to 12.34 and
                // is steady, while "?  12.34 g" gives the same number but is not.
                pResult.FromScaleIsSteady = (!pInfo.Contains("?") && !pInfo.Contains("^"));
                // '?' = unstable Information, '^' = error Information
                return pResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

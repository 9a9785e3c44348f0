/*
 * Drives a Kern scale over the serial link set up by VSerialScale: initialization fixes the port
 * framing and has taring done by the scale itself, and each received line is parsed for its first
 * number, with steadiness read from the line's last character.
 */
using System;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for Kern scales
    /// </summary>
    public class KernScale : VSerialScale
    {

        public override string ScaleCode { get { return "Kern Scale"; } }

        public override string ScaleInfo { get { return "Manage the Kern scales\r\nThe default settings are:\r\n Baud rate=4800, Data bit: 8, Parity: None, Stop bit: 1"; } }

        /// <summary>
        /// Initialize scale driver
        /// </summary>
        protected override void OnInizialize()
        {
            try
            {
                base.OnInizialize();

                // These are assigned after base.OnInizialize, so they are the values that remain;
                // the tare command gets the end-of-line string appended when it is sent.
                _SteadyInformationFromScaleNecessaryThreshold = new Weight(this, 10);
                _SteadyInformationFromScaleAlwaysEnough = false;
                _TareCommand = "T "; //kern scale specific
                _TareMode = E_TareMode.Real;
                _Port.BaudRate = 4800;
                _Port.Parity = System.IO.Ports.Parity.None;
                _Port.DataBits = 8;
                _Port.Handshake = System.IO.Ports.Handshake.None;
                _Port.StopBits = System.IO.Ports.StopBits.Two;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Manage Kern information
        /// </summary>
        /// <param name="pInfo">' '.123.45.g,' '.123.45.S (S = steady g = gross weigth)</param>
        /// <returns></returns>
        protected override ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                ProcessNewScaleWeightArgs pResult = base.ManageScaleInformation(pInfo);
                // The line is steady only when its final character is 'S': " 123.45 S" parses to
                // 123.45 and is steady, while " 123.45 g" parses to the same number but is not.
                pResult.FromScaleIsSteady = (pInfo.EndsWith("S"));
                return pResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

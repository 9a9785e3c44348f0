/*
 * Drives a Sartorius Entris scale over the VSerialScale serial link. Initialization fixes the port
 * framing, has taring done by the scale through a command, and replaces the flow-rate detection
 * settings. Each received line is parsed for its first number, with steadiness read from a unit
 * letter.
 */
using System;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for Sartorius Entris scales
    /// </summary>
    public class SartoriusEntrisScale : VSerialScale
    {

        public override string ScaleCode { get { return "Sartorius Entris Scale"; } }

        public override string ScaleInfo { get { return "Manage the Sartorius Entris scales\r\nThe default settings are:\r\n Baud rate=9600, Data bit: 7, Parity: Odd, Stop bit: 1"; } }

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
                // The command is sent with the end string appended, so the scale receives ESC,
                // then 'T', then "\r\n" by default.
                _TareCommand = "\x1BT"; // “Tara” esc+t
                _TareMode = E_TareMode.Real;
                _Port.BaudRate = 9600;
                _Port.Parity = System.IO.Ports.Parity.Odd;
                _Port.DataBits = 7;
                _Port.Handshake = System.IO.Ports.Handshake.None;
                _Port.StopBits = System.IO.Ports.StopBits.One;

                // These flow-rate settings are assigned after base.OnInizialize, so they override
                // whatever defaults the base initialization leaves.
                _FlowRateSteadyAverageItemCount = 4;
                _FlowRateLtPerMinutesToleranceAbs = 0.075;
                _FlowRateLtPerMinutesTolerancePerc = 7;
                _FlowRateSampleTime = 800;
                _FlowRateSteadyMinTime = 800;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Manage Sartorius Entris information
        /// </summary>
        /// <param name="pInfo">"        123.45 g" (g = steady)</param>
        /// <returns></returns>
        protected override ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                ProcessNewScaleWeightArgs pResult = base.ManageScaleInformation(pInfo);
                // Any 'g' in the line counts: "        123.45 g" is steady, a line ending in "kg"
                // also counts as steady, and a line with no unit does not.
                pResult.FromScaleIsSteady = (pInfo.Contains("g")); //g = steady word"        123.45 g"
                return pResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

using System;
using System.IO.Ports;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for Bacsa BS1100 scale
    /// </summary>
    public class BacsaBS1100Scale : VSerialScale
    {

        public override string ScaleCode { get { return "Bacsa 1100 Scale"; } }

        public override string ScaleInfo { get { return "Manage Bacsa 1100 scale\r\nThe default settings are:\r\n Baud rate=2400, Data bit: 8, Parity: None, Stop bit: 1"; } }

        /// <summary>
        /// Initialize scale driver
        /// </summary>
        protected override void OnInizialize()
        {
            try
            {
                base.OnInizialize();

                // These values match the defaults listed in ScaleInfo; changing one should change
                // both.
                _Port.BaudRate = 2400;
                _Port.Parity = Parity.None;
                _Port.DataBits = 8;
                _Port.Handshake = Handshake.None;
                _Port.StopBits = StopBits.One;

                // This model is tared virtually, so no tare command is set for the port.
                _TareMode = E_TareMode.Virtual;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Manage Bacsa BS1100 information
        /// </summary>
        /// <param name="pInfo">',T,T,WTST,WNET,+      142.85 ,kg,'</param>
        /// <returns></returns>
        protected override ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                // The frame's commas separate fields: read as spaces, so the generic parser does not
                // take the leading ',' for the weight; the raw line is kept for display.
                ProcessNewScaleWeightArgs pResult = base.ManageScaleInformation(pInfo.Replace(',', ' '));
                pResult.ScaleCompleteInformation = pInfo;
                // Steadiness is taken only from the "WTST" marker anywhere in the line.
                pResult.FromScaleIsSteady = pInfo.Contains("WTST");
                return pResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}

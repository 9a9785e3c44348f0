/*
 * Counter set for serial-protocol message traffic: messages sent, executed and not executed, plus
 * NACK, no-answer, CRC and other error counts. It is marked ClassInterfaceType.None, so COM
 * clients see it only through ComSPDiagnosticInterface, and it is serializable. The class only
 * stores the counts: callers set them through the properties and clear them with Reset.
 */
using System.Runtime.InteropServices;
using System;

namespace VelvoVex
{
    [Guid("1D967aE8-EBBA-33C7-955E-E72A2064F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public class SPDiagnostic : ComSPDiagnosticInterface
    {
        public SPDiagnostic()
        {

        }

        /// <summary>
        /// Plain int counters that start at zero and change only through their setters or Reset.
        /// </summary>
        int _SentMSG;
        int _ExecutedMSG;
        int _NotExecutedMSG;
        int _NackErrors;
        int _NoAnswerErrors;
        int _OtherErrors;
        int _CRCErrors;

        public int SentMSG
        {
            get
            {
                return this._SentMSG;
            }
            set
            {
                this._SentMSG = value;
            }
        }

        public int ExecutedMSG
        {
            get
            {
                return this._ExecutedMSG;
            }
            set
            {
                this._ExecutedMSG = value;
            }
        }

        public int NotExecutedMSG
        {
            get
            {
                return this._NotExecutedMSG;
            }
            set
            {
                this._NotExecutedMSG = value;
            }
        }

        public int NackErrors
        {
            get
            {
                return this._NackErrors;
            }
            set
            {
                this._NackErrors = value;
            }
        }

        public int NoAnswerErrors
        {
            get
            {
                return this._NoAnswerErrors;
            }
            set
            {
                this._NoAnswerErrors = value;
            }
        }

        public int CRCErrors
        {
            get
            {
                return this._CRCErrors;
            }
            set
            {
                this._CRCErrors = value;
            }
        }

        public int OtherErrors
        {
            get
            {
                return this._OtherErrors;
            }
            set
            {
                this._OtherErrors = value;
            }
        }

        /// <summary>
        /// Sets all seven counters to zero, the same state as a new object, so counting restarts on
        /// the same instance that clients already hold.
        /// </summary>
        public void Reset()
        {
            this._SentMSG = 0;
            this._ExecutedMSG = 0;
            this._NoAnswerErrors = 0;
            this._NotExecutedMSG = 0;
            this._NackErrors = 0;
            this._CRCErrors = 0;
            this._OtherErrors = 0;
        }
    }
}

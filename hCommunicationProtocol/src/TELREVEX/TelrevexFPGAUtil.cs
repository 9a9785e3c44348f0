/*
 * Builds the outgoing packets for writing an FPGA image over the STM link.
 * TelrevexWriteFPGACMDArgs is an FPGA_CMD packet that carries a command byte and, optionally, a
 * two-byte page index. For the image data, TelrevexWriteFPGADataPages cuts the byte stream into
 * 256-byte pages. Each TelrevexWriteFPGADataPageArgs then cuts its page into packets of at most
 * TelrevexSTMSendPacketArgs.MaxDataBytes. Each TelrevexWriteFPGADataPacketArgs is an FPGA_DATA
 * packet whose Address holds its index within the page.
 */
using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Text;
 using velveVex;
 
 namespace hCommunicationProtocol.TELREVEX
 {
 
     public class TelrevexWriteFPGACMDArgs : TelrevexSTMSendPacketArgs
     {
         /// <summary>
         /// A page index of -1 means no page index bytes are sent.
         /// </summary>
         public TelrevexWriteFPGACMDArgs(E_FPGACMDType pCmdType) : this(pCmdType, -1) { }
         E_FPGACMDType _CmdType = E_FPGACMDType.FPGA_CHECK_BUSY;
         public TelrevexWriteFPGACMDArgs(E_FPGACMDType pCmdType, int pPageIndex)
         {
             this.Command = E_TelrevexSTMCmds.FPGA_CMD;
             this.Address =0;
             this.CmdType = pCmdType;
             this.PageIndex = pPageIndex;
             // The length counts the command byte, plus the two page index bytes for
             // FPGA_WRITE_PAGE.
             this.Lenght = this.CmdType == E_FPGACMDType.FPGA_WRITE_PAGE ? (byte)3 : (byte)1;
         }
         public E_FPGACMDType CmdType { get { return this._CmdType; } set { this._CmdType = value; } }
         int _PageIndex = -1;
         public int PageIndex { get { return this._PageIndex; } set { this._PageIndex = value; } }
         bool _Ack;
         public bool Ack { get { return this._Ack; } set { this._Ack = value; } }

         /// <summary>
         /// Data is rebuilt from CmdType and PageIndex on every call, so changes to those
         /// properties appear in the next serialization; the base class then builds the full frame.
         /// </summary>
         public override List<byte> GetFullByteList(TelrevexSTMGetVersionResult pVersion)
         {
             try
             {
                 this.Data = new List<byte>();
                 this.Data.Add((byte)CmdType);
                 // With a page index the payload is three bytes: the command, then the low two
                 // bytes of PageIndex in BitConverter order. On a little-endian machine page 5
                 // gives [cmd, 5, 0] and page 300 gives [cmd, 44, 1].
                 if (this.PageIndex != -1)
                 {
                     // These two placeholders are required because the loop below assigns by index
                     // rather than appending.
                     this.Data.Add(0);
                     this.Data.Add(0);
                     byte[] aux = BitConverter.GetBytes(PageIndex);
                     for (int i = 0; i < 2; i++)
                     {
                         if(i<aux.Length)
                             this.Data[1+i] = aux[i];
                         else this.Data[1 + i] = 0;
                     }
                 }
                 return base.GetFullByteList(pVersion);
             }
             catch (Exception ex)
             {
                 throw ex;
             }
         }
     }
 
     public class TelrevexWriteFPGADataPages
     {
         ILog _Log;
         List<byte> _Data;
         #region Constructor
         //Constructor de datos
         public TelrevexWriteFPGADataPages(List<byte> pData)
         {
             this._Log = LogManager.GetLogger(this.GetType().Name);
             #region Code
             this.Data = pData;
             #endregion Code
         }
         #endregion Constructor

         public List<byte> Data { get { return this._Data; } set { this._Data = value; } }
 
 
         /// <summary>
         /// Each page starts at offset res.Count * 256, which works because only the last page can
         /// be shorter. For example, 600 bytes yield pages of 256, 256 and 88 bytes. Null or empty
         /// Data gives an empty list.
         /// </summary>
         public List<TelrevexWriteFPGADataPageArgs> GetPages()
         {
             List<TelrevexWriteFPGADataPageArgs> res = new List<TelrevexWriteFPGADataPageArgs>();
             try
             {
                 if (Data != null)
                 {
                     int length = Data.Count;
                     while (length > 0)
                     {
                         List<byte> myData = Data.GetRange(res.Count * 256, Math.Min(length, 256));
                         length -= myData.Count;
                         res.Add(new TelrevexWriteFPGADataPageArgs(myData));
                     }
                 }
             }
             catch(Exception ex)
             {
                 // On an error the pages built so far are still returned.
                 _Log.Error("Runtime error", ex);
             }
             return res;
         }
     }
 
     public class TelrevexWriteFPGADataPageArgs
     {
         ILog _Log;
        public TelrevexWriteFPGADataPageArgs(List<byte> pPageData)
         {
             this._Log = LogManager.GetLogger(this.GetType().Name);
             #region Code
             this.PageData = pPageData;
             #endregion Code
         }

         List<byte> _PageData;
         public List<byte> PageData { get { return this._PageData; } set { this._PageData = value; } } 
         /// <summary>
         /// Uses the same slicing as GetPages, with MaxDataBytes as the size. Each packet's ID is
         /// res.Count read before the add, so IDs run 0, 1, 2 within the page.
         /// </summary>
         public List<TelrevexWriteFPGADataPacketArgs> GetPackets()
         {
             List<TelrevexWriteFPGADataPacketArgs> res = new List<TelrevexWriteFPGADataPacketArgs>();
             try
             {
                 if (PageData != null)
                 {
                     int length = PageData.Count;
                     while (length > 0)
                     {
                         List<byte> myData = PageData.GetRange(res.Count * TelrevexSTMSendPacketArgs.MaxDataBytes, Math.Min(length, TelrevexSTMSendPacketArgs.MaxDataBytes));
                         length -= myData.Count;
                         res.Add(new TelrevexWriteFPGADataPacketArgs(myData, (short)res.Count));
                     }
                 }
             }
             catch(Exception ex)
             {
                _Log.Error("Runtime error", ex);
                 // Unlike GetPages, an error here discards the partial result and returns an empty
                 // list.
                 res = new List<TelrevexWriteFPGADataPacketArgs>();
             }
             return res;
         }
     }
 
     public class TelrevexWriteFPGADataPacketArgs : TelrevexSTMSendPacketArgs
     {
         public TelrevexWriteFPGADataPacketArgs(List<byte> pData, short pPackeyID)
         {
             this.Command = E_TelrevexSTMCmds.FPGA_DATA;
             // The packet's index within its page travels in the Address field.
             this.Address = (ushort) pPackeyID;
             this.Data = pData;
             // With null data, Lenght keeps whatever value the base class gives it.
             if (this.Data!=null)
                 this.Lenght = (byte)this.Data.Count;
                              
         }
     }
 }

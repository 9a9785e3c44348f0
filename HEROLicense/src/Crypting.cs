/*
 * Wraps a TripleDES cipher, created for each object from the key and IV fields, to turn typed
 * values into ciphertext bytes and back. Each typed Encode method converts its value to bytes with
 * BitConverter, ASCII or UTF-16, then calls EncodeBytes. Each Decode method calls DecodeBytes and
 * converts the plaintext back the same way. Dates are carried as OLE Automation doubles. The two
 * byte methods run only while the inherited IsActive is true and throw TypeLoadException
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace HERO_License
{
	public class Crypting : BaseActivatedClass
	{
		/// <summary>
		/// Created in OnInitialize, which both constructors call first, so it is set before any
		/// Encode or Decode call.
		/// </summary>
		TripleDES _Des = null;
		// placeholder key material
		byte[] _Keys = { (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, (byte)7, (byte)8, (byte)9
						   , (byte)10, (byte)11, (byte)12, (byte)13, (byte)14, (byte)15, (byte)16, (byte)17, (byte)18, (byte)19, (byte)20, (byte)21, (byte)22, (byte)23, (byte)24 };

		// placeholder initialization vector
		byte[] _IV = { (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, (byte)7, (byte)8 };

		/// <summary>
		/// Does not call ActivateClass, so the byte methods depend on IsActive as the base class
		/// leaves it.
		/// </summary>
		public Crypting()
		{
			try
			{
				OnInitialize();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public Crypting(byte[] pActivationKey)
		{
			try
			{
				OnInitialize();
				// Activation runs only after the cipher has been set up.
				ActivateClass(pActivationKey);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Makes a new encryptor on each call. Input is fed one InputBlockSize chunk at a time only
		/// while more than one block remains, so the last full or partial block always goes to
		/// TransformFinalBlock, which adds padding. With 8-byte blocks, 20 bytes go through as two
		/// blocks plus a final 4 bytes padded to 8, giving 24. An 8-byte double skips the loop and,
		/// with default PKCS7 padding, becomes 16 bytes.
		/// </summary>
		public byte[] EncodeBytes(byte[] pSourceBytes)
		{
			if (this.IsActive)
			{
				int i = 0;
				List<byte> lstBytes = new List<byte>();
				// BlockSize is in bits, so this one-block scratch buffer is 64 / 8 = 8 bytes and
				// is reused by every TransformBlock call.
				byte[] bfResult = new byte[_Des.BlockSize / 8];
				int n = pSourceBytes.Length;
				ICryptoTransform Transformer = null;

				Transformer = _Des.CreateEncryptor();
				int byteCount = Transformer.InputBlockSize;

				try
				{
					if (Transformer.CanTransformMultipleBlocks)
					{
						int result = 0;

						while (n - i > byteCount)
						{
							result = Transformer.TransformBlock(pSourceBytes, i, byteCount, bfResult, 0);
							for (int j = 0; j < result; j++)
							{
								lstBytes.Add(bfResult[j]);
							}
							i += result;
						}

						byte[] tmpBytes = Transformer.TransformFinalBlock(pSourceBytes, i, n - i);
						for (int j = 0; j < tmpBytes.Length; j++)
						{
							lstBytes.Add(tmpBytes[j]);
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				// The transform is disposed only when it reports it cannot be reused.
				if (!Transformer.CanReuseTransform)
				{
					Transformer.Dispose();
				}
				return lstBytes.ToArray();
			}
			throw (new System.TypeLoadException());

		}

		/// <summary>
		/// Follows the same chunking as EncodeBytes but uses a decryptor from the same key and IV,
		/// so it reverses EncodeBytes output. TransformFinalBlock removes the padding.
		/// </summary>
		public byte[] DecodeBytes(byte[] pSourceBytes)
		{
  			if (this.IsActive)
			{
				int i = 0;
				List<byte> lstBytes = new List<byte>();
				byte[] bfResult = new byte[_Des.BlockSize / 8];
				int n = pSourceBytes.Length;
				ICryptoTransform Transformer = null;

				Transformer = _Des.CreateDecryptor();
				int byteCount = Transformer.InputBlockSize;

				try
				{
					if (Transformer.CanTransformMultipleBlocks)
					{
						int result = 0;
						while (n - i > byteCount)
						{
							result = Transformer.TransformBlock(pSourceBytes, i, byteCount, bfResult, 0);
							for (int j = 0; j < result; j++)
							{
								lstBytes.Add(bfResult[j]);
							}
							// Advances by the number of bytes TransformBlock reports it wrote.
							i += result;
						}

						byte[] tmpBytes = Transformer.TransformFinalBlock(pSourceBytes, i, n - i);

						for (int j = 0; j < tmpBytes.Length; j++)
						{
							lstBytes.Add(tmpBytes[j]);
						}
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
				if (!Transformer.CanReuseTransform)
				{
					Transformer.Dispose();
				}

				//just in case we have added the first eight bytes twice
				for (int j = 8; j < 16; j++)
				{
					// Removes up to eight bytes starting at index 8, one per pass, while more than
					// eight remain. A 24-byte plaintext becomes 16 and a 12-byte one becomes 8,
					// while 8-byte and 4-byte numeric values are left unchanged.
					if (lstBytes.Count > 8)
					{
						lstBytes.RemoveAt(8);
					}
				}
				return lstBytes.ToArray();
			}
			throw (new System.TypeLoadException());
		}

		public byte[] EncodeDateTime()
		{
			try
			{
				// Uses local time.
				return (EncodeDateTime(DateTime.Now));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeDateTime(DateTime pDateTime)
		{
			try
			{
				// The OLE Automation double is the form that DecodeDateTime turns back with
				// FromOADate.
				double d = pDateTime.ToOADate();
				return (EncodeDouble(d));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public DateTime DecodeDateTime(byte[] pByteArray)
		{
			try
			{
				double dbl = DecodeDouble(pByteArray);
				DateTime dt = DateTime.FromOADate(dbl);
				return (dt);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeDouble(double pValue)
		{
			try
			{
				return (EncodeBytes(BitConverter.GetBytes(pValue)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public double DecodeDouble(byte[] pByteArray)
		{
			try
			{
				// Reads the first 8 decoded bytes, and BitConverter throws if fewer come back.
				return (BitConverter.ToDouble(DecodeBytes(pByteArray),0));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeInt(int pValue)
		{
			try
			{
				return (EncodeBytes(BitConverter.GetBytes(pValue)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public int DecodeInt(byte[] pByteArray)
		{
			try
			{
				// Reads only the first 4 decoded bytes.
				return (BitConverter.ToInt32(DecodeBytes(pByteArray), 0));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeLong(long pValue)
		{
			try
			{
				return (EncodeBytes(BitConverter.GetBytes(pValue)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public long DecodeLong(byte[] pByteArray)
		{
			try
			{
				return (BitConverter.ToInt64(DecodeBytes(pByteArray), 0));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeASCIIString(string pValue)
		{
			try
			{
				// ASCII encoding replaces any non-ASCII character with '?', so such text does not
				// round-trip.
				return (EncodeBytes(ASCIIEncoding.ASCII.GetBytes(pValue)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public string DecodeASCIIString(byte[] pByteArray)
		{
			try
			{
				return (ASCIIEncoding.ASCII.GetString(DecodeBytes(pByteArray)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public byte[] EncodeUnicodeString(string pValue)
		{
			try
			{
				// Writes two bytes per UTF-16 code unit, little-endian.
				return (EncodeBytes(System.Text.UnicodeEncoding.Unicode.GetBytes(pValue)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public string DecodeUnicodeString(byte[] pByteArray)
		{
			try
			{
				return (UnicodeEncoding.Unicode.GetString(DecodeBytes(pByteArray)));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void OnInitialize()
		{
			try
			{
				// A 24-byte key selects three-key TripleDES. The IV has to match the 8-byte block
				// size, or its setter throws.
				_Des = TripleDES.Create();
				_Des.Key = _Keys;
				_Des.IV = _IV;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

	}
}

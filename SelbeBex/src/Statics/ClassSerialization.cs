/*
 * Turns any serializable object into a byte array with BinaryFormatter and back again, so bytes
 * from ObjectToByteArray can be passed to ByteArrayToObject to rebuild an object of the same type.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelbeBex.Statics
{
    /// <summary>
    /// Provides generic methods for object serialization and deserialization
    /// Extend @ https://stackoverflow.com/questions/1446547/how-to-convert-an-object-to-a-byte-array-in-c-sharp
    /// </summary>
    public static class ClassSerialization
    {
        public static byte[] ObjectToByteArray(Object obj)
        {
            try
            {
                // A null object gives null, not an empty array, so callers must check for null.
                if (obj == null)
                {
                    return null;
                }

                BinaryFormatter oBinaryFormatter = new BinaryFormatter();
                MemoryStream oMemoryStream = new MemoryStream();
                oBinaryFormatter.Serialize(oMemoryStream, obj);
                // ToArray returns only the written bytes, not the stream's larger internal buffer.
                return oMemoryStream.ToArray();
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ////// Convert a byte array to an Object
        public static Object ByteArrayToObject(byte[] arrBytes)
        {
            try
            {
                MemoryStream memStream = new MemoryStream();
                BinaryFormatter binForm = new BinaryFormatter();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                // Writing leaves the position at the end, so the stream is rewound or Deserialize
                // would find no data to read.
                memStream.Seek(0, SeekOrigin.Begin);

                return binForm.Deserialize(memStream);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}

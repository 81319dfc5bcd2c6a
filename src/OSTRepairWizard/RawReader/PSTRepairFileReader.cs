using System;
using System.IO;
using System.Diagnostics;



namespace OSTRepairWizard.RawReader
{
    /// <summary>
    /// Reads raw bytes from a mailbox stream; only the FILE data type reads anything, other types
    /// give null or leave buffers untouched.
    /// </summary>
    public class PSTRepairFileReader
    {
        private enum DataType : byte
        {
            FILE,
            MEMORY,
            TEXT,
            STRING
        }

        private FileStream pstFS;

        private bool isInit = false;
        public PSTRepairReadTypes readType;
        private TextWriterTraceListener tr1;
        private DataType dataType;

        public PSTRepairFileReader()
        {
        }

        public PSTRepairFileReader(FileStream stream)
        {
            this.dataType = DataType.FILE;
            this.readType = PSTRepairReadTypes.FileRead;
            this.pstFS = stream;
        }

        /// <summary>
        /// Sets only the MEMORY type; no stream is attached, so Length and Position would throw on
        /// a null stream.
        /// </summary>
        public PSTRepairFileReader(Object objFS, Object file_entry)
        {
            this.dataType = DataType.MEMORY;
        }

        /// <summary>
        /// Copies the bytes to a temporary file and reads from that, so data read from memory goes
        /// through the same file path.
        /// </summary>
        public PSTRepairFileReader(byte[] data)
        {
            this.readType = PSTRepairReadTypes.FileRead;
            TemporaryFiles tf = new TemporaryFiles();
            string fileName = tf.CreateTemporaryFile(data);
            this.pstFS = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite);
            this.dataType = DataType.FILE;
        }

        public long Length
        {
            get
            {
                long len = pstFS.Length;
                return len;
            }
        }

        public long Position
        {
            get
            {
                long position = pstFS.Position;
                return position;
            }
            set
            {
                // Setting the position is ignored unless the reader is backed by a file.
                if (dataType == DataType.FILE)
                {
                    pstFS.Position = value;
                }
            }
        }

        public void Close()
        {
            if (dataType == DataType.FILE)
            {
                if (pstFS != null)
                {
                    pstFS.Close();
                }
            }
        }

        public void Dispose()
        {
            try
            {
                if (pstFS != null)
                    pstFS.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Returns an empty string for the given buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string PrintBuffer(byte[] buffer)
        {
            return "";
        }

        /// <summary>
        /// This function reads a block for the input Param data
        /// </summary>
        /// <param name="data">Byte array</param>
        /// <param name="offset">offset from the lenStart, where to read</param>
        /// <param name="len">Length to read data from a given length</param>
        /// <returns>none, but produces byte data</returns>
        public void Read(ref byte[] data, long offset, long len)
        {
            try
            {
                if (dataType == DataType.FILE)
                {
                    this.pstFS.Position = offset;
                    this.pstFS.Read(data, 0, (int)len);
                }
            }
            catch { }
        }

		/// <summary>
        /// This function reads a block from a given length 
        /// </summary>
        /// <param name="pos">Where the read starts with</param>
        /// <param name="len">End at requested length</param>
        /// <returns>Requested Byte array data</returns>
        public byte[] ReadBlock(long pos, int len)
        {
            byte[] data = null;
            try
            {
                if (dataType == DataType.FILE)
                {
                    byte[] buf = new byte[len];
                    this.pstFS.Position = pos;
                    // A short read near the end of the stream still returns a buffer of len bytes,
                    // padded with zeros.
                    int ret = this.pstFS.Read(buf, 0, len);
                    data = buf;
                }
                else if (dataType != DataType.MEMORY)
                {
                    data = null;
                }
            }
            catch
            {
                data = null;
            }

            return data;
        }

		/// <summary>
        /// This function reads a block from a given length 
        /// </summary>
        /// <param name="len">End at requested length</param>
        /// <returns>Requested Byte array data</returns>
        public byte[] ReadBytes(int len)
        {
            try
            {
                if (dataType == DataType.FILE)
                {
                    byte[] buf = new byte[len];
                    this.pstFS.Read(buf, 0, len);
                    return buf;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// This function reads the next 512 bytes after the current position
        /// </summary>
        /// <returns>returns null if it fails</returns>
        public byte[] ReadNextBlock()
        {
            try
            {
                byte[] buffArray = new byte[512];
                int readBytes = pstFS.Read(buffArray, 0, buffArray.Length);
                return buffArray;
            }
            catch { }

            return null;
        }
    }
}

/*
 * Keeps reader records out of memory in one temporary file. SaveRecord turns the table, other and
 * array block dictionaries of a PSTRepairReader into one byte buffer, appends it at the end of the
 * file, stores its byte range under a string key, and then nulls the dictionaries. ReadRecord
 * looks up the key, reads that range back and rebuilds the three dictionaries. All state is static
 * and shared by every caller: the open stream, the file name and the key-to-range map.
 * InitializeStore must run before either call, because it opens the stream and creates the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace OSTRepairWizard.GUI
{
    public class StorageFile
    {
        private static string filenameStore = null;
        /// <summary>
        /// Maps each saved key to the byte range of its record in the store file. Keys sort as
        /// strings, so "10" sorts before "9".
        /// </summary>
        private static SortedDictionary<string, RecordRange> dictOffset = null;
        private static long offsetCount = 0;
        private static int Counter = 0;
        /// <summary>
        /// Read-write stream over the store file. Each record is appended at the stream's current
        /// length and read back by seeking to its saved offset.
        /// </summary>
        private static FileStream fs = null;

        public static void DeleteFile()
        {
            try
            {
                // The stream is closed first because File.Delete fails on a file this process
                // still holds open. The map and the stream field are left as they are, so
                // InitializeStore must run again before more records are saved.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

                if (File.Exists(filenameStore))
                {
                    File.Delete(filenameStore);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the shared message helper instead of being thrown to
                // the caller.
                Constants.ShowExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Starts a new, empty store in a new temporary file
        /// </summary>
        public static void InitializeStore()
        {
            // Closing any previous stream lets the old file be deleted below. A failed delete is
            // ignored and leaves that file on disk.
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }

            if (File.Exists(filenameStore))
            {
                try
                {
                    File.Delete(filenameStore);
                }
                catch { }
            }

            // GetTempFileName creates a unique empty file. FileMode.Create then opens it at zero
            // length, so the first record starts at offset 0.
            filenameStore = Path.GetTempFileName();
            fs = File.Open(filenameStore, FileMode.Create,FileAccess.ReadWrite);
            // A new map drops every key of the previous store, since those ranges pointed into the
            // old file.
            dictOffset = new SortedDictionary<string, RecordRange>();
        }

        /// <summary>
        /// This function reads the record
        /// </summary>
        /// <param name="index">Key that is used to read data</param>
        /// <param name="pstObj">PST - Header to read</param>
        public static void ReadRecord(string index, ref PSTRepairReader pstObj)
        {
            try
            {
                RecordRange offsetOfRecord = new RecordRange();

                // A missing key leaves the default range of 0 to 0, so the buffer read below is
                // empty.
                dictOffset.TryGetValue(index, out offsetOfRecord);

                StorageFile.fs.Position = offsetOfRecord._begin;
                byte[] recordData = new byte[offsetOfRecord._end- offsetOfRecord._begin];

                StorageFile.fs.Read(recordData, 0, recordData.Length);


                // The three dictionaries are replaced before parsing, so any blocks the reader
                // held are dropped. An error partway through leaves them partly filled, because
                // the outer catch swallows it.
                pstObj.PstTableBlocks = new SortedDictionary<long, PSTRepairTableBlocks>();
                pstObj.PstOtherBlocks = new SortedDictionary<long, PSTRepairOtherBlocks>();
                pstObj.PstArrayBlocks = new SortedDictionary<long, PSTRepairArrayBlocks>();

                PSTRepairArrayManipulation dataArray = new PSTRepairArrayManipulation(recordData);

                // Sections come in the order SaveRecord writes them. Each starts with a 4-byte
                // count; here every entry is an 8-byte key followed by a 13-byte table block.
                int tableCount = BitConverter.ToInt32(dataArray.ReadBytes(4),0);

                for (int i = 0; i < tableCount; i++)
                {
                    long startOff = BitConverter.ToInt64(dataArray.ReadBytes(8),0);

                    PSTRepairTableBlocks tableblock = new PSTRepairTableBlocks(dataArray.ReadBytes(13));

                    pstObj.PstTableBlocks.Add(startOff, tableblock);
                }

                tableCount = BitConverter.ToInt32(dataArray.ReadBytes(4),0);

                for (int i = 0; i < tableCount; i++)
                {
                    long startOff = BitConverter.ToInt64(dataArray.ReadBytes(8),0);

                    PSTRepairOtherBlocks otherBlock = new PSTRepairOtherBlocks(dataArray.ReadBytes(12));

                    pstObj.PstOtherBlocks.Add(startOff, otherBlock);
                }

                tableCount = BitConverter.ToInt32(dataArray.ReadBytes(4),0);

                for (int i = 0; i < tableCount; i++)
                {
                    // Each array entry gives its own item count before its key. The body that
                    // follows is a 4-byte size plus 8 bytes per item, so 3 items read 28 bytes.
                    int indexCount = BitConverter.ToInt32(dataArray.ReadBytes(4),0);
                    long startOff = BitConverter.ToInt64(dataArray.ReadBytes(8),0);

                    PSTRepairArrayBlocks arrayBlock = new PSTRepairArrayBlocks(dataArray.ReadBytes(indexCount * 8 + 4), indexCount);

                    pstObj.PstArrayBlocks.Add(startOff,arrayBlock);
                }
            }
            catch { }
        }

        /// <summary>
        /// This function saves the records of pstObj into file base structure
        /// </summary>
        /// <param name="pstObj">Where record data reads</param>
        /// <param name="index">Index of data</param>
        public static void SaveRecord(ref PSTRepairReader pstObj, string index)
        {
            try
            {
                RecordRange offSaveRecord = new RecordRange();
                // Records are appended at the current end of the file, so earlier records never
                // move and their saved ranges stay valid.
                offSaveRecord._begin = StorageFile.fs.Length;

                List<long> tableCount = new List<long>(pstObj.PstTableBlocks.Keys);
                List<long> otherCount = new List<long>(pstObj.PstOtherBlocks.Keys);
                List<long> arrayCount = new List<long>(pstObj.PstArrayBlocks.Keys);

                int arrayIndices = 0;
                int savingIndex = 0;

                for (int i = 0; i < arrayCount.Count; i++)
                {
                    arrayIndices += pstObj.PstArrayBlocks[arrayCount[i]].arrayItems.Count * 8;
                }

                // The size is 21 bytes per table block, 20 per other block, and 16 plus 8 per item
                // for each array block, plus 12 for the three counts. For example, 2 table blocks,
                // 1 other block and 1 array block of 3 items give 42 + 20 + 16 + 24 + 12 = 114
                // bytes.
                byte[] TableDataArray = new byte[tableCount.Count * 21 + otherCount.Count * 20 + arrayCount.Count * 16 + arrayIndices + 12];

                byte[] TableDataString = null;

                Array.Copy(BitConverter.GetBytes(tableCount.Count), 0, TableDataArray, savingIndex, 4);

                savingIndex += 4;

                for (int i = 0; i < tableCount.Count; i++)
                {
                    PSTRepairTableBlocks tableBlock = pstObj.PstTableBlocks[tableCount[i]];
                    TableDataString = tableBlock.ConvertToByteArray(tableCount[i]);
                    // Each table entry takes 21 bytes, which ReadRecord splits into an 8-byte key
                    // and a 13-byte body.
                    Array.Copy(TableDataString, 0, TableDataArray, savingIndex, 21);
                    savingIndex += 21;
                }

                Array.Copy(BitConverter.GetBytes(otherCount.Count), 0, TableDataArray, savingIndex, 4);
                savingIndex += 4;

                for (int i = 0; i < otherCount.Count; i++)
                {
                    PSTRepairOtherBlocks otherBlock = pstObj.PstOtherBlocks[otherCount[i]];

                    TableDataString = otherBlock.ConvertToByteArray(otherCount[i]);

                    Array.Copy(TableDataString, 0, TableDataArray, savingIndex, 20);
                    savingIndex += 20;
                }

                Array.Copy(BitConverter.GetBytes(arrayCount.Count), 0, TableDataArray, savingIndex, 4);
                savingIndex += 4;

                for (int i = 0; i < arrayCount.Count; i++)
                {
                    try
                    {
                        PSTRepairArrayBlocks arrayBlock = pstObj.PstArrayBlocks[arrayCount[i]];
                        TableDataString = arrayBlock.ConvertToByteArray(arrayCount[i]);

                        // Array entries vary in length, so the whole converted array is copied and
                        // savingIndex moves forward by its length.
                        Array.Copy(TableDataString, 0, TableDataArray, savingIndex, TableDataString.Length);
                        savingIndex += TableDataString.Length;
                    }
                    catch { }
                }

                offSaveRecord._end = offSaveRecord._begin + TableDataArray.Length;

                StorageFile.fs.Position = offSaveRecord._begin;
                StorageFile.fs.Write(TableDataArray, 0, TableDataArray.Length);
                StorageFile.fs.Flush();

                // The key is added only once its range is written. Add throws on a key that is
                // already saved; the outer catch then leaves the earlier record under that key.
                dictOffset.Add(index, offSaveRecord);

                // Nulling the dictionaries releases the blocks. ReadRecord with the same key
                // rebuilds them from the file.
                pstObj.PstTableBlocks = null;
                pstObj.PstOtherBlocks = null;
                pstObj.PstArrayBlocks = null;
            }
            catch { }
        }

        private struct RecordRange
        {
            public long _begin;
            public long _end;
        }
    }
}

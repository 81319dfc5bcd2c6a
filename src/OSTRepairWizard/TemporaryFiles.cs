using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using OSTRepairWizard.RawReader;

namespace OSTRepairWizard
{
    /// <summary>
    /// Writes, deletes and exports files. Failures while creating or deleting are swallowed, and
    /// the file name is returned anyway, except that writing given data to a new temp file
    /// passes its error on.
    /// </summary>
    public class TemporaryFiles
    {
        public TemporaryFiles()
        {
        }

        /// <summary>
        /// This method is for  creating the emporary file 
        /// </summary>
        /// <param name="data">data is the emporary file</param>
        /// It returns the file name 
        public string CreateTemporaryFile(byte[] data)
        {
            //get the temporary file name by using the temp path
            string fileName = Path.GetTempFileName();

            // If writing fails, the stream is closed and the error goes to the caller. A null data
            // array leaves the zero-length file created by GetTempFileName.
            FileStream mystream = null;
            try
            {
                //check whether the data is null or not 
                if (data != null)
                {
                    //create a object for the file strem class and open the file by writing random
                    //data to the temp file
                    mystream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.ReadWrite);
                    //write the data to the stream
                    mystream.Write(data, 0,
                        data.Length);
                    //flush the stream
                    mystream.Flush();
                    //close the stream
                    mystream.Close();
                    //dispose the stream
                    mystream.Dispose();
                }
            }
            catch
            {
                if (mystream != null)
                    mystream.Close();
                throw;
            }
            //return the file name
            return fileName;
        }
        /// <summary>
        /// This method is for  creating the emporary file 
        /// </summary>
        /// <param name="data">data is the emporary file</param>
        /// It returns the file name 
        public string CreateTemporaryFile(byte[] data, string fileName)
        {
            // Only an empty name gets the default; a null name throws in Path.GetTempPath() +
            // fileName, outside the try. An existing file of the same name is overwritten.
            if (fileName == "")
            {
                fileName = "Decoded.txt";
            }
            fileName = Path.GetTempPath() + fileName;

            FileStream mystream = null;
            try
            {

                if (data != null)
                {
                    //Open file
                    mystream = System.IO.File.Open(fileName, FileMode.Create, FileAccess.ReadWrite);
                    //write data
                    mystream.Write(data, 0, data.Length);
                    //flush stream
                    mystream.Flush();
                    //close stream
                    mystream.Close();
                }

            }
            catch
            {
                if (mystream != null)
                    mystream.Close();
            }
            //return the file name
            return fileName;
        }

        public string CreateTemporaryFile(PSTRepairFileReader reader)
        {
            //get the temporary file name by using the temp path
            string fileName = Path.GetTempFileName();

            FileStream mystream = null;
            try
            {
                //check whether the data is null or not 
                if (reader != null)
                {
                    //create a object for the file strem class and open the file by writing random
                    //data to the temp file
                    mystream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.ReadWrite);
                    //write the data to the stream
                    byte[] buffer = new byte[reader.Length];
                    // The whole source is read into one buffer, so a source over int.MaxValue
                    // bytes cannot be copied by this method.
                    reader.Read(ref buffer, 0, buffer.Length);
                    mystream.Write(buffer, 0, buffer.Length);
                    //flush the stream
                    mystream.Flush();
                    //close the stream
                    mystream.Close();
                    //dispose the stream
                    mystream.Dispose();
                }
            }
            catch
            {
                if (mystream != null)
                    mystream.Close();
            }
            //return the file name
            return fileName;
        }

        public void DeleteTemporaryFile(string name)
        {
            //delete the file if it exists
            try
            {
                if (System.IO.File.Exists(name))
                {
                    System.IO.File.Delete(name);
                }
            }
            catch { }
        }

        public void DeleteTemporaryFile(List<string> fileNamesList)
        {
            // Each delete has its own catch, so one locked file does not stop the rest of the list
            // from being removed.
            try
            {
                //enumerate the file names of the given list and delete the existing files
                for (int i = 0; i < fileNamesList.Count; i++)
                {
                    if (System.IO.File.Exists(fileNamesList[i]))
                    {
                        try
                        {
                            System.IO.File.Delete(fileNamesList[i]);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
        }

        public void WriteStringListToFile(List<string> list)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // Cancelling writes nothing. Exceptions while opening or writing are not caught here
            // and reach the caller, and the stream is not closed if a write throws.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                FileStream mystream = System.IO.File.Open(saveFileDialog.FileName, FileMode.Create, FileAccess.ReadWrite);
                TextWriter tw = new StreamWriter(mystream);
                for (int j = 0; j < list.Count; j++)
                {
                    tw.WriteLine(list[j]);
                }
                tw.Flush();
                tw.Close();
            }
        }
    }
}

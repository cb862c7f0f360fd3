/*
 * Appends timestamped lines to a per-name text file in the data folder and creates the file when
 * the logger is constructed.
 */
using System;
using System.IO;

namespace Utilities
{
    public class Logging
    {
        private string fileName_;

        public Logging(string fileName)
        {
            // DataPath is joined with no separator, so a name of "sync" gives DataPath +
            // "log_sync.txt".
            fileName_ = Constants.DataPath + "log_" + fileName + ".txt";
            // create the log if it doesn't already exist
            if (!System.IO.File.Exists(fileName_))
            {
                System.IO.File.Create(fileName_).Close();
            }            
        }

        public void WriteLog(string message)
        {
            using (StreamWriter sw = new StreamWriter(fileName_, true))
            {
                // Each call opens, appends to and closes the file; the timestamp uses local time
                // in the current culture's format.
                sw.WriteLine(DateTime.Now.ToString() + " " + message);
            }
        }

    }
}

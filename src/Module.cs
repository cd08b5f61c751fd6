/*
 * Records the version resource and file system details of one file path. Name holds the path.
 * CollectInformation reads FileVersionInfo and then creates a FileInfo, and sets InfoCollected
 * only when both steps succeed. Details turns these into display text, or a not-collected message
 * when collection did not finish. Clear resets the path and both results.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Reporter
{
    public class Module
    {
        private string name;
        /// <summary>
        /// Set only at the end of a successful CollectInformation and reset by Clear; callers can
        /// read it but cannot set it.
        /// </summary>
        private bool infoCollected;
        private FileVersionInfo fileVersionInformation;
        private FileInfo fileInformation;
        
        public Module() { }

        public Module(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public bool InfoCollected
        {
            get { return infoCollected; }
        }

        public FileVersionInfo FileVersionInformation
        {
            get { return fileVersionInformation; }
            set { fileVersionInformation = value; }
        }

        public FileInfo FileInformation
        {
            get { return fileInformation; }
            set { fileInformation = value; }
        }

        /// <summary>
        /// Returns the version block followed by length and creation time; when collection failed it
        /// returns a fixed not-collected message instead.
        /// </summary>
        public string Details
        {
            get
            {
                string details = String.Empty;

                if (InfoCollected)
                {
                    if (FileVersionInformation != null)
                    {
                        details = FileVersionInformation.ToString();
                    }

                    if (FileInformation != null)
                    {
                        // The text is appended directly after the version block with no separator.
                        // For example, a 4096-byte file adds "Length:    4096 bytes", then a line
                        // break and the creation time.
                        details += "Length:    " + FileInformation.Length + " bytes" + "\r\nCreationTime:    " + FileInformation.CreationTime;
                    }
                }
                else
                {
                    // String.Format with no arguments returns the text unchanged.
                    details = String.Format("Информация о модуле не получена");
                }
                    
                return details;
            }
        }

        public bool CollectInformation() 
        {
            // Reset first so that a failed repeat call does not leave true from an earlier
            // success.
            infoCollected = false;

            try
            {
                // A missing file makes GetVersionInfo throw FileNotFoundException; both catch
                // branches return false with InfoCollected still false.
                FileVersionInformation = FileVersionInfo.GetVersionInfo(Name);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                // The FileInfo constructor checks only the path. Length and CreationTime are read
                // from disk when Details uses them.
                FileInformation = new FileInfo(Name);
            }
            catch (Exception)
            {
                return false;
            }

            infoCollected = true;
            return true;
        }

        /// <summary>
        /// After Clear, Details returns the not-collected message until CollectInformation succeeds
        /// again.
        /// </summary>
        public void Clear()
        {
            Name = String.Empty;

            infoCollected = false;
            FileVersionInformation = null;
            FileInformation = null;
        }
    }
}

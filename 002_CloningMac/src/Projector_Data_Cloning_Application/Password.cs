using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
//admin passsword data acquisition
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// Reads and writes the password record. The record is an XML file carried in a
    /// password-protected zip with fixed names in the temp folder.
    /// </summary>
    class Password
    {
        // variables of XML file analysis
        public string xml_Pass { get; set; }      // XML acquisition password
        public string xml_ErrCnt { get; set; }    // XML acquisition password authentication error frequency
        public string xml_Hint;                   // XML acquisition password hint
        public string xml_Pass_Count { get; set; }  // It means storage count in Password
        public string xml_Hint_Count;               // It means storage count in Hint
        // XML zip file name
        private const string Cloning_FileNameZip = "cloning_temporary.zip";
        // XML expansion file name
        private const string Cloning_FileName = "cloning_temporary.xml";

        /// <summary>
        /// GetTempPath ends with a separator and GetDirectoryName strips it. Example: "C:\Temp\"
        /// becomes "C:\Temp", so the later + "\\" joins don't double the separator.
        /// </summary>
        private string TempPath = Path.GetDirectoryName(Path.GetTempPath());
        /// <summary>
        /// Analyze XML acquisition password information
        /// <returns>result to true:success false:failure/returns>
        /// </summary>
        public bool GetPasswordInfo()
        {
            bool result = false;
            string strCloningFilePath;        // XML expansion file full path

            // Extraction errors are swallowed. Only the XDocument.Load below reports failure,
            // through the return value.
            ZipFileExpansion();

            // Path creation
            strCloningFilePath = TempPath + "\\" + Cloning_FileName;
            try
            {
                byte[] PassByte;
                var Passelement = XDocument.Load(strCloningFilePath);
                // Every child of the root is read, and the values of the last child stay in the
                // fields.
                foreach (var master in Passelement.Root.Elements())
                {
                    //Get password count
                    var query_count_pass = from x in master.Element("Pass").Elements("count") select x.Value;
                    // The count is kept as the joined text of the count elements. "0" means the
                    // password has no bytes.
                    xml_Pass_Count = string.Join("", query_count_pass);

                    // Get password
                    if (string.Join("", query_count_pass) != "0")
                    {
                        var query_pass = from x in master.Element("Pass").Elements("item") select x.Value;
                        int iCount = 0;
                        // Each item is one byte value. More than 128 items throw
                        // IndexOutOfRangeException, and the method then returns false.
                        PassByte = new byte[128];
                        foreach (var item in query_pass)
                        {
                            PassByte[iCount] = (byte)Convert.ToInt32(item);
                            iCount++;
                        }
                        // Only the bytes actually read are decoded. The count element does not
                        // limit the length.
                        xml_Pass = Encoding.UTF8.GetString(PassByte, 0, iCount);
                    }
                    else
                    {
                        xml_Pass = "";
                    }

                    // Acquires the number of incorrect authentication in XML acquisition password
                    var query_ErrCnt = from x in master.Elements("ErrorCnt") select x.Value;
                    // Several ErrorCnt elements would be joined with commas.
                    xml_ErrCnt = string.Join(",", query_ErrCnt);

                    //Get hint count
                    var query_count_hint = from x in master.Element("Hint").Elements("count") select x.Value;
                    xml_Hint_Count = string.Join("", query_count_hint);

                    // Get hint
                    if (string.Join("", query_count_hint) != "0")
                    {
                        var query_Hint = from x in master.Element("Hint").Elements("item") select x.Value;
                        int iCount = 0;
                        PassByte = new byte[128];
                        foreach (var item in query_Hint)
                        {
                            PassByte[iCount] = (byte)Convert.ToInt32(item);
                            iCount++;
                        }
                        xml_Hint = Encoding.UTF8.GetString(PassByte, 0, iCount);
                    }
                    else
                    {
                        // A missing hint is stored as "None", while a missing password is stored
                        // as "".
                        xml_Hint = "None";
                    }
                }
                // Any exception gives false, including a missing file or a missing Pass or Hint
                // element. Fields set before the exception keep their values.
                result = true;
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Expand XML acquisition password setting file
        /// </summary>
        private void ZipFileExpansion()
        {
            // Create FastZip instance
            FastZip fz = new FastZip();

            // set password 
            string password = "cloning_temp_file";
            // This password must match the one used in ZipFileFileCreation. The zip is extracted
            // to the temp root, so the XML lands at TempPath\cloning_temporary.xml.
            fz.Password = password;

            // Zip file path
            string filename = TempPath + "\\" + Cloning_FileNameZip;

            // Expanding directory
            string outPath = TempPath;

            // When creating a specific file extension file, set a regular expression here
            string fileFilter = "";
            try
            {
                // Decompression
                fz.ExtractZip(filename, outPath, fileFilter);
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Compress the XML acquisition password setting file
        /// </summary>
        public void ZipFileFileCreation()
        {
            // Create FastZip instance
            FastZip fz = new FastZip();

            // Do not create empty directory if there is no uncompressed directory
            fz.CreateEmptyDirectories = false;

            //Storing settings
            fz.UseZip64 = UseZip64.Dynamic; //If you include more than 4 GB of data can be compressed

            // Zip file path when compressing (existing zip file with the same name is overwritten)
            string filename = TempPath + "\\" + Cloning_FileNameZip;

            // Target directory to compress
            string sourceDirectory = TempPath + "\\Cloning_Application";

            // Set password for compressed zip file
            string strPass = "cloning_temp_file";
            // The same zip password as in ZipFileExpansion.
            fz.Password = strPass;

            // When compressing only specific file extension files, set regular expressions here
            string fileFilter = @"\.xml$";

            // Whether compression is recursive (including subdirectories)
            bool recurse = false;

            // Create directory
            if (!File.Exists(TempPath + "\\" + "Cloning_Application"))
            {
                // CreateDirectory does nothing if the folder already exists.
                DirectoryInfo dirInfo = Directory.CreateDirectory(TempPath + "\\" + "Cloning_Application");
            }
            if (File.Exists(TempPath + "\\Cloning_Application\\" + Cloning_FileName))
            {
                // File.Move throws if the destination exists, so any earlier copy is removed
                // first.
                File.Delete(TempPath + "\\Cloning_Application\\" + Cloning_FileName);
            }
            // This is outside the try, so a missing XML throws to the caller.
            File.Move(TempPath + "\\" + Cloning_FileName, TempPath + "\\Cloning_Application\\" + Cloning_FileName);
            // The zip holds only the .xml files directly inside Cloning_Application, since recurse
            // is false.
            File.Delete(TempPath + "\\" + Cloning_FileNameZip);
            try
            {
                // Compress
                fz.CreateZip(filename, sourceDirectory, recurse, fileFilter);
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Create a password file to save to the projector
        /// </summary>
        /// <returns>result to true:success false:failure/returns>
        public bool CreatePasswordFile(string password, string hint)
        {
            bool result = false;
            try
            {
                string strCloningFilePath;  // xml file path
                strCloningFilePath= TempPath + "\\" + Cloning_FileName;

                // Confirm that there are no extraneous blanks at the beginning of the write file.
                File.WriteAllText(strCloningFilePath, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n");
                File.AppendAllText(strCloningFilePath, "<!DOCTYPE boost_serialization>\r\n");
                File.AppendAllText(strCloningFilePath, "<boost_serialization signature=\"serialization::archive\" version=\"14\">\r\n");
                // The element layout and the class_id, tracking_level and version attributes are
                // what GetPasswordInfo and the receiver parse. Keep the order.
                File.AppendAllText(strCloningFilePath, "<ClPswdObject_ class_id=\"0\" tracking_level=\"0\" version=\"0\">\r\n");
                // Convert a string to byte array using UTF-8
                // Count the bytes up to the first null character
                byte[] PassBytes = Encoding.UTF8.GetBytes(password ?? "");
                // byteCount stops at the first zero byte. Example: "ab\0c" gives a count of 2.
                int byteCount = 0;
                int writtenCount;
                foreach (var bytedata in PassBytes)
                {
                    if (bytedata == 0)
                    {
                        break;
                    }
                    byteCount++;
                }
                File.AppendAllText(strCloningFilePath, "<Pass>\r\n");
                File.AppendAllText(strCloningFilePath, "<count>" + byteCount.ToString() + "</count>\r\n");
                File.AppendAllText(strCloningFilePath, "<item_version>0</item_version>\r\n");
                writtenCount = 0;
                // Writes the first byteCount bytes as decimal items. Example: "ab" writes
                // <item>97</item><item>98</item> with a count of 2.
                foreach (var bytedata in PassBytes)
                {
                    File.AppendAllText(strCloningFilePath, "<item>" + bytedata.ToString() + "</item>\r\n");
                    writtenCount++;
                    if (writtenCount >= byteCount)
                    {
                        break;
                    }
                }
                File.AppendAllText(strCloningFilePath, "</Pass>\r\n");
                // xml_ErrCnt is written as is. A null value gives an empty element.
                File.AppendAllText(strCloningFilePath, "<ErrorCnt>" + xml_ErrCnt + "</ErrorCnt>\r\n");

                // Convert a string to byte array using UTF-8
                // Count the bytes up to the first null character
                byte[] hintBytes = Encoding.UTF8.GetBytes(hint ?? "");
                byteCount = 0;
                writtenCount = 0;
                foreach (var bytedata in hintBytes)
                {
                    if (bytedata == 0)
                    {
                        break;
                    }
                    byteCount++;
                }
                File.AppendAllText(strCloningFilePath, "<Hint>\r\n");
                File.AppendAllText(strCloningFilePath, "<count>" + byteCount.ToString() + "</count>\r\n");
                File.AppendAllText(strCloningFilePath, "<item_version>0</item_version>\r\n");
                foreach (var bytedata in hintBytes)
                {
                    File.AppendAllText(strCloningFilePath, "<item>" + bytedata.ToString() + "</item>\r\n");
                    writtenCount++;
                    if (writtenCount >= byteCount)
                    {
                        break;
                    }
                }
                File.AppendAllText(strCloningFilePath, "</Hint>\r\n");
                File.AppendAllText(strCloningFilePath, "</ClPswdObject_>\r\n");
                File.AppendAllText(strCloningFilePath, "</boost_serialization>\r\n");
                result = true;
            }
            catch
            {
                // Any IO error returns false, and a partly written XML file may remain.
                result = false;
            }
            return result;
        }
    }
}

/*
 * Keeps an in-memory list of model-name and 12-character model-ID pairs and stores it as an XML
 * file inside a password-protected zip under File_Path. Init extracts the zip into the
 * Cloning_Application_Table folder, loads the versioned XML with Read_File2, and deletes the
 * extracted XML. Callers can then add, clear or look up entries. Close writes the list back as
 * XML, zips the folder and removes the folder. Table_Unreadable links the two ends: a failed
 * extraction or parse in Init makes Close skip writing. Init must run before Close for stored
 * entries to survive, because Close writes only what the list holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;

namespace Model_Identification
{
    public class Model_Auto_Table
    {
        #region file
        /// <summary>
        /// Every path is built by appending one of the constants below to this value as plain text.
        /// </summary>
        private string File_Path;
        private const string Model_Name_TableFolder = @"/Cloning_Application_Table";
        /// <summary>
        /// The zip sits beside the folder rather than inside it, so zipping the folder never packs
        /// the zip itself.
        /// </summary>
        private const string Model_Name_TableZip = @"/model_name_table.zip";
        private const string Model_Name_TableFile = @"/model_name_table.xml";
        /// <summary>
        /// Written into each saved file, and also the lowest version Read_File2 accepts; it is
        /// parsed with double.Parse for that comparison.
        /// </summary>
        const string Table_Version = "1.0";
        #endregion
        //文字列  string ModelName
        //        string ModelID //Machine id + OEM Id + PJ Id
        private List<ModelTableItem> ModelTableArray = new List<ModelTableItem>();
        // Set when the stored table could not be read; Close then leaves the stored zip as it is.
        private bool Table_Unreadable = false;
        /// <summary>
        /// Only stores the path; nothing is read until Init runs.
        /// </summary>
        public Model_Auto_Table(string path)
        {
            File_Path = path;
        }
        public void Init()
        {
            // File.Exists returns false for a directory, so CreateDirectory runs on every Init; it
            // does nothing when the folder already exists.
            if (!File.Exists($"{File_Path}{Model_Name_TableFolder}"))
            {
                System.IO.Directory.CreateDirectory($"{File_Path}{Model_Name_TableFolder}");
            }
            if(File.Exists($"{File_Path}{Model_Name_TableZip}"))
            {
                // Extraction and parse errors are not thrown; they set Table_Unreadable instead.
                File_Open();
                Read_File2();
                // The extracted XML is deleted after loading, so between Init and Close the list
                // is the only copy of the table.
                if (File.Exists($"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}"))
                {
                    File.Delete($"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}");
                }
            }
        }
        /// <summary>
        /// The folder with the XML is removed only if zipping succeeds; otherwise it stays for the
        /// next attempt. A stored table that Init could not read is not replaced.
        /// </summary>
        public void Close()
        {
            if (Table_Unreadable)
            {
                return;
            }
            // The XML is written first so the zip step packs the current list; ZipFileCreation
            // writes it again only if no file exists.
            CreateTableFile2();
            if (ZipFileCreation())
            {
                //OK
                if (File.Exists($"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}"))
                {
                    File.Delete($"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}");
                }
                if (Directory.Exists($"{File_Path}{Model_Name_TableFolder}"))
                {
                    // The recursive delete also removes any other files left in the folder.
                    Directory.Delete($"{File_Path}{Model_Name_TableFolder}", true);
                }
            }
        }
        /// <summary>
        /// An extraction error marks the stored table unreadable, so that Close keeps it.
        /// </summary>
        private void File_Open()
        {
            string sPassword = "<ZIP_PASSWORD>";
            string sInputPath = $"{File_Path}{Model_Name_TableZip}";
            string sOutputPath = $"{File_Path}{Model_Name_TableFolder}";
            string sFilter = "";

            try
            {
                FastZip fz = new FastZip();

                fz.Password = sPassword;
                fz.ExtractZip(sInputPath, sOutputPath, sFilter);
            }
            catch (Exception ex)
            {
                Table_Unreadable = true;
            }
        }
        private void Read_File()
        {
            //xml file
            string xmlfile = $"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}";
            // Errors here are swallowed without setting Table_Unreadable, unlike in Read_File2.
            try
            {
                List<string> name_list = new List<string>();
                List<string> id_list = new List<string>();
                XDocument xdocument;
                using (XmlReader reader = XmlReader.Create(xmlfile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    xdocument = XDocument.Load(reader);
                }
                // Elements on a missing node yields an empty sequence instead of throwing, so a
                // file without Name or ID items adds nothing.
                foreach (string node in xdocument.Elements("Table").Elements("Name").Elements("item").Select(item => item.Value))
                {
                    name_list.Add(node);
                }
                foreach (string node in xdocument.Elements("Table").Elements("ID").Elements("item").Select(item => item.Value))
                {
                    id_list.Add(node);
                }
                //要素数がおかしかったら、
                if (name_list.Count != id_list.Count)
                {
                    // Names and IDs are paired by position, so a count mismatch discards both
                    // lists.
                    return;
                }
                //配列追加
                for (int i = 0; i < name_list.Count; i++)
                {
                    Model_Table_Add(name_list[i], id_list[i]);
                }
              
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reads the versioned layout. Files with a Version that is missing, non-numeric, zero or
        /// below Table_Version are ignored. Any missing element throws, and the table is then marked
        /// unreadable.
        /// </summary>
        private void Read_File2()
        {
            //xml file
            string xmlfile = $"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}";
            try
            {
                List<string> name_list = new List<string>();
                List<string> id_list = new List<string>();
                XDocument xdocument;
                // DTD processing is prohibited, so a file containing a DOCTYPE makes the reader
                // throw; the catch below then marks the table unreadable.
                using (XmlReader reader = XmlReader.Create(xmlfile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    xdocument = XDocument.Load(reader);
                }
                IEnumerable<XElement> xEnum = xdocument.Element("Table").Elements("Projector");
                // Element returns null for a missing node, so .Value throws, and the catch turns
                // that into Table_Unreadable.
                string get_version = xdocument.Element("Table").Element("Version").Value;
                //double 変換
                double get_double_version = 0.0;
                // A non-numeric version leaves 0.0, which the check below rejects.
                double.TryParse(get_version, out get_double_version);
                // 0以下 または 最新ver より小さい
                // error
                if (get_double_version <= 0.0 || get_double_version < double.Parse(Table_Version))
                {
                    // Example: a version of 0.9, or text, returns here, while 1.0 and 2.5 go on.
                    // This return leaves Table_Unreadable false, so Close later overwrites the
                    // stored zip with whatever the list holds.
                    return;
                }
                foreach(XElement _element in xEnum)
                {
                    name_list.Add(_element.Element("PJInfo").Element("ModelName").Value);

                    string model_id = _element.Element("PJInfo").Element("Model1005").Value;
                    model_id += _element.Element("PJInfo").Element("Model1006").Value;
                    // Joins the three 4-character parts back into the 12-character ID that
                    // CreateTableFile2 splits.
                    model_id += _element.Element("PJInfo").Element("Model1007").Value;
                    id_list.Add(model_id);
                }
                //要素数がおかしかったら、
                if (name_list.Count != id_list.Count)
                {
                    return;
                }
                //配列追加
                for (int i = 0; i < name_list.Count; i++)
                {
                    // Entries are added only after every Projector has been parsed, so a failure
                    // partway through leaves the list unchanged.
                    Model_Table_Add(name_list[i], id_list[i]);
                }

            }
            catch (Exception ex)
            {
                Table_Unreadable = true;
            }
        }
        /// <summary>
        /// Writes the older Name/ID layout that Read_File reads. Names are XML-escaped.
        /// </summary>
        public void CreateTableFile()
        {
            try
            {
                string tablefile_path = $"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}";
                string sCreatedContent;
                sCreatedContent = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n";
                // WriteAllText replaces any existing file; each later line is added by a separate
                // AppendAllText call that opens and closes the file.
                File.WriteAllText(tablefile_path, sCreatedContent);

                if (File.Exists(tablefile_path))
                {
                    File.AppendAllText(tablefile_path, "<Table>\r\n");
                    File.AppendAllText(tablefile_path, "<Name>\r\n");
                    foreach (ModelTableItem item in ModelTableArray)
                    {
                        File.AppendAllText(tablefile_path, $"<item>{ System.Security.SecurityElement.Escape(item.ModelName) }</item>\r\n");
                    }
                    File.AppendAllText(tablefile_path, "</Name>\r\n");
                    File.AppendAllText(tablefile_path, "<ID>\r\n");
                    foreach (ModelTableItem item in ModelTableArray)
                    {
                        // IDs are written without escaping, unlike names.
                        File.AppendAllText(tablefile_path, $"<item>{ item.ModelID }</item>\r\n");
                    }
                    File.AppendAllText(tablefile_path, "</ID>\r\n");
                    File.AppendAllText(tablefile_path, "</Table>\r\n");
                }
            }
            catch (Exception ex)
            {

            }
            return;
        }
        public void CreateTableFile2()
        {
            try
            {
                string tablefile_path = $"{File_Path}{Model_Name_TableFolder}{Model_Name_TableFile}";
                string sCreatedContent;
                sCreatedContent = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n";
                // If the folder is missing this throws DirectoryNotFoundException, which the catch
                // swallows, so no file is written.
                File.WriteAllText(tablefile_path, sCreatedContent);

                if (File.Exists(tablefile_path))
                {
                    File.AppendAllText(tablefile_path, "<Table>\r\n");
                    File.AppendAllText(tablefile_path, $"<Version>{Table_Version}</Version>\r\n");
                    for(int i = 0; i < ModelTableArray.Count; i ++)
                    {
                        File.AppendAllText(tablefile_path, "<Projector>\r\n");
                        File.AppendAllText(tablefile_path, "<PJInfo>\r\n");
                        File.AppendAllText(tablefile_path, $"<ModelName>{ System.Security.SecurityElement.Escape(ModelTableArray[i].ModelName) }</ModelName>\r\n");
                        // ModelID must have at least 12 characters: "ABCD12345678" gives ABCD,
                        // 1234 and 5678. A shorter ID throws, and the catch stops writing, which
                        // leaves the file without its closing tags.
                        File.AppendAllText(tablefile_path, $"<Model1005>{ ModelTableArray[i].ModelID.Substring(0, 4) }</Model1005>\r\n");
                        File.AppendAllText(tablefile_path, $"<Model1006>{ ModelTableArray[i].ModelID.Substring(4, 4) }</Model1006>\r\n");
                        File.AppendAllText(tablefile_path, $"<Model1007>{ ModelTableArray[i].ModelID.Substring(8, 4) }</Model1007>\r\n");
                        File.AppendAllText(tablefile_path, "</PJInfo>\r\n");
                        File.AppendAllText(tablefile_path, "</Projector>\r\n");
                    }
                    File.AppendAllText(tablefile_path, "</Table>\r\n");
                }
            }
            catch (Exception ex)
            {

            }
            return;
        }
        private Boolean ZipFileCreation()
        {
            //Cloning_Application_Tableを圧縮する
            string SaveFile = $"{File_Path}{Model_Name_TableZip}";
            string FolderPath = $"{File_Path}{Model_Name_TableFolder}";
            // Only files directly inside the folder are zipped.
            Boolean Recurse = false;
            if (!File.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            //xmlがない場合は、新しく作る
            if (!File.Exists($"{FolderPath}{Model_Name_TableFile}"))
            {
                // Covers the case where CreateTableFile2 was not run first or its write failed.
                CreateTableFile2();
            }
            if (File.Exists(SaveFile))
            {
                // Any existing zip is removed before CreateZip runs, so after a CreateZip error no
                // zip remains at this path.
                File.Delete(SaveFile);
            }
            try
            {
                FastZip fz = new FastZip();
                fz.Password = "<ZIP_PASSWORD>";
                fz.CreateEmptyDirectories = false;
                fz.UseZip64 = UseZip64.Dynamic;
                // Subfolders are left out. The two nulls mean no file or directory filter.
                fz.CreateZip(SaveFile, FolderPath, Recurse, null, null);
            }
            catch (System.Exception ex)
            {
                // Returning false makes Close keep the folder and its XML.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Duplicates are not checked, and the lookups below return the first match.
        /// </summary>
        public void Model_Table_Add(string name, string id)
        {
            ModelTableItem table = new ModelTableItem()
            {
                ModelName = name,
                ModelID = id,
            };
            ModelTableArray.Add(table);
        }
        public void Model_Table_Clear()
        {
            ModelTableArray.Clear();
        }
        /// <summary>
        /// Uses an exact, case-sensitive comparison on the ID; a null argument throws, and
        /// Model_Name_Unknown is returned when no entry matches.
        /// </summary>
        public string Model_Table_Check_string(string data)
        {
            foreach(ModelTableItem item in ModelTableArray)
            {
                if(data.Equals(item.ModelID))
                {
                   return item.ModelName; 
                }
            }
            return Model_Enum.Model_Name_Unknown;
        }
        #region false
        //モデル名は本体のものか
        public bool Model_Name_Table_Check_bool(string name)
        {
            // Uses an exact, case-sensitive comparison against each stored name, stopping at the
            // first hit; a null argument throws.
            foreach(ModelTableItem item in ModelTableArray)
            {
                if(name.Equals(item.ModelName))
                {
                    return true;
                }
            }
            return false;
        }
        //モデルーIDは本体のものか
        public bool Model_ID_Table_Check_bool(string id)
        {
            foreach (ModelTableItem item in ModelTableArray)
            {
                if (id.Equals(item.ModelID))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

    }
    public class ModelTableItem
    {
        public string ModelName { get; set; }
        public string ModelID { get; set; }

        public ModelTableItem()
        {

        }
        
    }
}

#region
using System;
using System.IO;
using System.Windows.Forms;
#endregion

namespace Projector_Data_Cloning_Application.Model_Identification
{
    static class Identification
    {
        /// <summary>
        /// Holds -1 until a file passes every check, and is reset to -1 on each failure, so -1
        /// means no valid model is known.
        /// </summary>
        public static int x1005 { set; get; } = -1;
        public static int x1006 { set; get; } = -1;
        public static int x1007 { set; get; } = -1;
        /// <summary>
        /// The model name decoded from the archive. It is set to "" on any failure after the file
        /// is found to exist.
        /// </summary>
        public static string FileModelName { set; get; }

        /// <summary>
        /// Returns true only when the name decoded from the archive equals the name the identifier
        /// sum maps to. A missing file, a file that cannot be read or an invalid archive clears the
        /// stored results and returns false.
        /// </summary>
        public static bool Model_Identification_Processing(string ZipFile)
        {
            bool ret = false;

            if (File.Exists(ZipFile) == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return ret;
            }


            Byte[] data = FiletoByte(ZipFile);
            if (data == null) {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return ret;
            }


            if (ZipOpen(data) == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return ret;
            }


            // 機種情報からのモデル名の生成
            string ModelName = "";
            // The three identifiers are added together, and only the total is looked up. For
            // example, 34000 + 46 + 0 selects 34046.
            ModelName = Model_Check.Model_Check_string(x1005 + x1006 + x1007);


            // データファイルから取得した文字列と一致するか調べます
            if (FileModelName.Equals(ModelName) == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return ret;
            }

            return true;
        }


        // ファイルのデータを byte 配列へ格納する
        static byte[] FiletoByte(String FileName) 
        {
            FileStream fs = null;
            byte[] data = null;


            FileInfo fi = new FileInfo(FileName);
            // Files larger than 1 MiB (1048576 bytes) are rejected before any read, which caps the
            // size of the buffer.
            if (fi.Length > 1048576L)
            {
                return data;
            }


            try 
            {
                fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                data = new Byte[fs.Length];
                // A single Read call is relied on to fill the whole buffer.
                fs.Read(data, 0, data.Length);
                return data;
            }
            catch (Exception)
            {
                data = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return data;
        }
        
        static bool ZipOpen(byte [] data)
        {
            bool ret = false;

            bool endcd = false;

            // 終端レコードの検索
            int pos = 0;
            // Scans forward for the four-byte end record signature and stops at the first match.
            // The pos + 3 guard stops the check from reading past the end of the data.
            foreach (byte dat in data)
            {
                if ((pos + 3 < data.Length) && (data[pos] == 80) && (data[pos+1] == 75) && (data[pos+2] == 5) && (data[pos+3] == 6))
                {
                    Console.Write("Target = {0}\n", pos);
                    endcd = true;
                    break;
                }
                pos++;
            }


            if (endcd == false)
            {
                Console.WriteLine("このZipファイルは有効ではありません\n");
                return ret;
            }


            // 正規のファイルかどうかチェック
            long ptr = pos + 4;
            // Moves 20 bytes from the start of the signature, to the two-byte length field of the
            // archive comment.
            ptr += 16;
            if ((data[ptr] + data[ptr + 1]) != 96)
            {
                Console.WriteLine("無効なファイルです\n");
                return ret;
            }
            // ptr now points at the first byte of the comment, and all later offsets are measured
            // from here.
            ptr += 2;


            int IDOffset = data[ptr + 4];
            int NameLengthKey = data[ptr + 5];
            int NameOffset = data[ptr + 6];

            int proSize = 6;
            // The start of the identifier block depends on the comment byte IDOffset. Its mask is
            // always read from the fixed offset 61.
            int EncryptPos = 7 + IDOffset;

            Byte[] EncryptData = new Byte[proSize];
            Byte[] KeyData = new Byte[proSize];
            Byte[] Final_result_Data = new Byte[proSize];
            // A comment that is not a package can place the identifiers outside the data.
            if (ptr + EncryptPos + proSize > data.Length || ptr + 61 + proSize > data.Length)
            {
                return ret;
            }
            for (int p = 0; p < proSize; p++)
            {
                EncryptData[p] = data[ptr + EncryptPos + p];
                KeyData[p] = data[ptr + 61 + p];
                Final_result_Data[p] = Convert.ToByte(EncryptData[p] ^ KeyData[p]);
                Console.WriteLine("機種情報[{0}] = {1}\n", p, Final_result_Data[p].ToString("x2"));
            }


            // 機種情報の算出
            x1005 = BitConverter.ToInt32(new Byte[] { Final_result_Data[1], Final_result_Data[0], 0x00, 0x00 }, 0);
            x1006 = BitConverter.ToInt32(new Byte[] { Final_result_Data[3], Final_result_Data[2], 0x00, 0x00 }, 0);
            x1007 = BitConverter.ToInt32(new Byte[] { Final_result_Data[5], Final_result_Data[4], 0x00, 0x00 }, 0);


            if (ptr + (7 + NameOffset) >= data.Length)
            {
                return ret;
            }
            byte FileTypeNameProList = data[ptr + (7 + NameOffset)];
            // The name length is the first name byte XORed with NameLengthKey, so it lies between 0
            // and 255.
            int FileTypeNameLength = FileTypeNameProList ^ NameLengthKey;
            
            
            // The masked name and its masks must both lie inside the data; the masks end with the
            // 96-byte comment, so a length above 29 is not a package.
            if (ptr + (7 + NameOffset) + FileTypeNameLength > data.Length || ptr + 67 + FileTypeNameLength > data.Length)
            {
                return ret;
            }
            Byte[] FileTypeNameProName = new Byte[FileTypeNameLength];
            Byte[] FileTypeNameProKey = new Byte[FileTypeNameLength];
            Byte[] FileTypeNameResult = new Byte[FileTypeNameLength];
            for (int s1 = 0; s1 < FileTypeNameLength; s1++) {
                FileTypeNameProName[s1] = data[ptr + (7 + NameOffset) + s1];
                // Each name byte is XORed with the mask that starts at the fixed offset 67.
                FileTypeNameProKey[s1] = data[ptr + 67 + s1];
                FileTypeNameResult[s1] = Convert.ToByte(FileTypeNameProName[s1] ^ FileTypeNameProKey[s1]);
            }
            FileModelName = System.Text.Encoding.ASCII.GetString(FileTypeNameResult);
            Console.WriteLine("プロジェクターのモデル名は{0}\n", FileModelName);


            return true;
        }
    }
}

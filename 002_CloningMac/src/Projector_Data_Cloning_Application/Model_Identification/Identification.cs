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
            int x = 0;
            // Scans forward for the four-byte end record signature and stops at the first match.
            // The x + 3 guard stops the check from reading past the end of the data.
            foreach (byte dat in data)
            {
                if ((x + 3 < data.Length) && (data[x] == 80) && (data[x+1] == 75) && (data[x+2] == 5) && (data[x+3] == 6))
                {
                    Console.Write("Target = {0}\n", x);
                    endcd = true;
                    break;
                }
                x++;
            }


            if (endcd == false)
            {
                Console.WriteLine("このZipファイルは有効ではありません\n");
                return ret;
            }


            // 正規のファイルかどうかチェック
            long y = x + 4;
            // Moves 20 bytes from the start of the signature, to the two-byte length field of the
            // archive comment.
            y += 16;
            if ((data[y] + data[y + 1]) != 96)
            {
                Console.WriteLine("無効なファイルです\n");
                return ret;
            }
            // y now points at the first byte of the comment, and all later offsets are measured
            // from here.
            y += 2;


            int z1 = data[y];
            int z2 = data[y + 1];
            int z3 = data[y + 2];
            int z4 = data[y + 3];
            int z5 = data[y + 4];
            int z6 = data[y + 5];
            int z7 = data[y + 6];

            int r = 6;
            // The start of the identifier block depends on the comment byte z5. Its mask is always
            // read from the fixed offset 61.
            int s = 7 + z5;

            Byte[] bit = new Byte[r];
            Byte[] bit2 = new Byte[r];
            Byte[] bit3 = new Byte[r];
            // A comment that is not a package can place the identifiers outside the data.
            if (y + s + r > data.Length || y + 61 + r > data.Length)
            {
                return ret;
            }
            for (int p = 0; p < r; p++)
            {
                bit[p] = data[y + s + p];
                bit2[p] = data[y + 61 + p];
                bit3[p] = Convert.ToByte(bit[p] ^ bit2[p]);
                Console.WriteLine("機種情報[{0}] = {1}\n", p, bit3[p].ToString("x2"));
            }


            // 機種情報の算出
            x1005 = BitConverter.ToInt32(new Byte[] { bit3[1], bit3[0], 0x00, 0x00 }, 0);
            x1006 = BitConverter.ToInt32(new Byte[] { bit3[3], bit3[2], 0x00, 0x00 }, 0);
            x1007 = BitConverter.ToInt32(new Byte[] { bit3[5], bit3[4], 0x00, 0x00 }, 0);


            if (y + (7 + z7) >= data.Length)
            {
                return ret;
            }
            byte jichicd = data[y + (7 + z7)];
            byte key1 = Convert.ToByte(z6);
            // The name length is the first name byte XORed with z6, so it lies between 0 and 255.
            int key2 = Convert.ToInt32(Convert.ToByte(jichicd ^ key1));
            
            
            // The masked name and its masks must both lie inside the data; the masks end with the
            // 96-byte comment, so a length above 29 is not a package.
            if (y + (7 + z7) + key2 > data.Length || y + 67 + key2 > data.Length)
            {
                return ret;
            }
            Byte[] Modelbuff = new Byte[key2];
            Byte[] Modelbuff2 = new Byte[key2];
            Byte[] Modelbuff3 = new Byte[key2];
            for (int s1 = 0; s1 < key2; s1++) {
                Modelbuff[s1] = data[y + (7 + z7) + s1];
                // Each name byte is XORed with the mask that starts at the fixed offset 67.
                Modelbuff2[s1] = data[y + 67 + s1];
                Modelbuff3[s1] = Convert.ToByte(Modelbuff[s1] ^ Modelbuff2[s1]);
            }
            FileModelName = System.Text.Encoding.ASCII.GetString(Modelbuff3);
            Console.WriteLine("プロジェクターのモデル名は{0}\n", FileModelName);


            return true;
        }
    }
}

/*
 * Reads a package file of at most 1 MiB, finds the ZIP end-of-central-directory record, and
 * decodes a model ID and a model name hidden by XOR masks in its 96-byte archive comment.
 * Model_Identification_Processing runs the steps in order: FiletoByte loads the bytes, ZipOpen
 * fills the three ID properties and FileModelName, and Model_Check_string maps the sum of the IDs
 * to a name. The file is accepted only when that name equals the decoded one. On any failure the
 * shared static properties are reset to -1 and an empty name, so callers should read them only
 * after a true result.
 */
using System;
using System.IO;
namespace Cloning_Mac.Model_Identification
{
    static class Identification
    {
        /// <summary>
        /// These are the decoded 16-bit ID parts, and -1 means no package has been identified or
        /// the last attempt failed.
        /// </summary>
        public static int x1005 { get; set; } = -1;
        public static int x1006 { get; set; } = -1;
        public static int x1007 { get; set; } = -1;

        /// <summary>
        /// This is null until the first call, empty after a failed one, and otherwise holds the
        /// name decoded from the comment.
        /// </summary>
        public static string FileModelName { get; set; } = null;

        /// <summary>
        /// Returns true only when the file exists, loads, decodes, and its ID sum names the same
        /// model as its decoded name. The properties then stay set from that file.
        /// </summary>
        public static bool Model_Identification_Processing(string ZipFile)
        {
            bool state = false;
            if (File.Exists(ZipFile) == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return state;
            }

            byte[] packagefile = FiletoByte(ZipFile);
            if (packagefile == null)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return state;
            }

            state = ZipOpen(packagefile);
            if (state == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return state;
            }

            // The three parts are added, not concatenated. For example, 0x8000 + 0x0400 + 0x00FE
            // gives 0x84FE, which maps to CP-EU4501WN, while a sum that matches no model yields an
            // empty string.
            string model_pare_name = Model_Check.Model_Check_string(x1005 + x1006 + x1007);
            // string.Equals is ordinal and case-sensitive. Both 0x84FE and 0x86FE map to the same
            // name text.
            if (model_pare_name.Length == 0 || FileModelName.Equals(model_pare_name) == false)
            {
                x1005 = -1;
                x1006 = -1;
                x1007 = -1;
                FileModelName = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the file is larger than 1 MiB (1,048,576 bytes) or when opening or
        /// reading throws. The exception is swallowed and the stream is closed in finally.
        /// </summary>
        private static byte[] FiletoByte(string FileName)
        {
            FileStream fs = null;
            byte[] b = null;
            if (new FileInfo(FileName).Length > 1 * 1024 * 1024)
            {
                return b;
            }
            try
            {
                fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                b = new byte[fs.Length];
                fs.Read(b, 0, b.Length);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return b;
        }

        /// <summary>
        /// Decodes the first end-of-central-directory record found in the data. It returns false if
        /// there is none or if its comment is not shaped like a package. It can leave the ID
        /// properties set when a later check fails, and the caller then resets them.
        /// </summary>
        private static bool ZipOpen(byte[] data)
        {
            bool b = false;
            bool stat = false;
            int pos = 0;
            foreach (var item in data)
            {
                // 0x50 0x4B 0x05 0x06 is the ZIP end-of-central-directory signature, and the scan
                // stops at its first occurrence.
                if (pos + 3 < data.Length && data[pos] == 0x50 && data[pos + 1] == 0x4B && data[pos + 2] == 0x05 && data[pos + 3] == 0x06)
                {
                    stat = true;
                    break;
                }
                pos++;
            }

            if (stat == false)
            {
                return b;
            }
            long ptr = pos + 4;

            // The comment-length field sits 20 bytes after the start of the signature, which is 16
            // bytes after its end.
            ptr += 16;
            // The two length bytes are summed rather than read as a little-endian value, so 0x60
            // 0x00 and 0x00 0x60 both pass as 96.
            if (data[ptr] + data[ptr + 1] != 0x60)
            {
                return b;
            }

            // From here on, ptr points at the first comment byte. Every offset below is relative to
            // it.
            ptr += 2;
            // Comment bytes 4, 5 and 6 give IDOffset, NameLengthKey and NameOffset, each in the
            // range 0 to 255.
            int IDOffset = data[ptr + 4];
            int NameLengthKey = data[ptr + 5];
            int NameOffset = data[ptr + 6];

            int proSize = 6;
            // The six ID bytes start 7 + IDOffset bytes into the comment. Their masks sit at the
            // fixed comment offset 61.
            int EncryptPos = 4 + 3 + (IDOffset + 0);
            byte[] EncryptData = new byte[proSize];
            byte[] KeyData = new byte[proSize];
            byte[] Final_result_Data = new byte[proSize];
            // A comment that is not a package can place the key outside the data.
            if (ptr + EncryptPos + proSize > data.Length || ptr + 61 + proSize > data.Length)
            {
                return b;
            }
            for (int ForSum = 0; ForSum < proSize; ForSum++)
            {
                EncryptData[ForSum] = data[ptr + EncryptPos + ForSum];
                KeyData[ForSum] = data[ptr + 61 + ForSum];
                Final_result_Data[ForSum] = Convert.ToByte(EncryptData[ForSum] ^ KeyData[ForSum]);
            }
            // Each pair is read with its first byte as the high byte on a little-endian machine,
            // so decoded bytes 0x84 and 0xFE become 0x84FE. The upper two bytes are zero, which
            // keeps each part between 0 and 65535.
            x1005 = BitConverter.ToInt32(new byte[] { Final_result_Data[1], Final_result_Data[0], 0x00, 0x00 }, 0);
            x1006 = BitConverter.ToInt32(new byte[] { Final_result_Data[3], Final_result_Data[2], 0x00, 0x00 }, 0);
            x1007 = BitConverter.ToInt32(new byte[] { Final_result_Data[5], Final_result_Data[4], 0x00, 0x00 }, 0);

            // The masked name length is the byte at comment offset 7 + NameOffset, XORed with
            // NameLengthKey.
            // The result is 0 to 255. That same byte is also the first masked name byte.
            if (ptr + (4 + 3 + NameOffset) >= data.Length)
            {
                return b;
            }
            byte FileTypeNameProList = data[ptr + (4 + 3 + NameOffset)];
            int FileTypeNameLength = FileTypeNameProList ^ NameLengthKey;

            // The masked name and its masks must both lie inside the data; the masks end with the
            // 96-byte comment, so a length above 29 is not a package.
            if (ptr + (4 + 3 + NameOffset) + FileTypeNameLength > data.Length || ptr + 67 + FileTypeNameLength > data.Length)
            {
                return b;
            }
            byte[] FileTypeNameProName = new byte[FileTypeNameLength];
            byte[] FileTypeNameProKey = new byte[FileTypeNameLength];
            byte[] FileTypeNameResult = new byte[FileTypeNameLength];
            for (int ForSum = 0; ForSum < FileTypeNameLength; ForSum++)
            {
                FileTypeNameProName[ForSum] = data[ptr + (4 + 3 + NameOffset) + ForSum];
                FileTypeNameProKey[ForSum] = data[ptr + 67 + ForSum];
                FileTypeNameResult[ForSum] = Convert.ToByte(FileTypeNameProName[ForSum] ^ FileTypeNameProKey[ForSum]);
            }
            // Encoding.ASCII turns bytes above 0x7F into '?', so a name containing them will not
            // equal any model name.
            FileModelName = System.Text.Encoding.ASCII.GetString(FileTypeNameResult);
            return true;
        }
    }
    /// <summary>
    /// Display names for the supported models. CP_EU4501WNJ returns the same text as CP_EU4501WN.
    /// </summary>
    public static class Model_Name
    {
        public static string CP_EU4501WN { get { return "CP-EU4501WN"; } }
        public static string CP_EU4501WNJ { get { return "CP-EU4501WN"; } }
        public static string HCP_N4501WU { get { return "HCP-N4501WU"; } }
        public static string CP_EU5001WN { get { return "CP-EU5001WN"; } }
        public static string HCP_N5000WU { get { return "HCP-N5000WU"; } }
        public static string LP_EU5002 { get { return "LP-EU5002"; } }
        public static string LCP_E5000U { get { return "LCP-E5000U"; } }
    }
    /// <summary>
    /// These are the ID sums that Model_Check_string accepts, each tied to the Model_Name property
    /// with the same name.
    /// </summary>
    public enum Model_Iden
    {
        CP_EU4501WN = 0x84FE,
        CP_EU4501WNJ = 0x86FE,
        HCP_N4501WU = 0x850E,
        CP_EU5001WN = 0x8503,
        HCP_N5000WU = 0x8513,
        LP_EU5002 = 0x8643,
        LCP_E5000U = 0x8653,
    }
    class Model_Check
    {
        public static void Model_Check_void()
        {
        }

        /// <summary>
        /// Returns true when the text equals any Model_Name value exactly. The comparison is
        /// ordinal, so case and spacing must match.
        /// </summary>
        public static bool Model_Check_bool(string data)
        {
            bool bstat = true;
            if (data.Equals(Model_Name.CP_EU4501WN) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.CP_EU4501WNJ) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.HCP_N4501WU) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.CP_EU5001WN) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.HCP_N5000WU) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.LP_EU5002) == true)
            {
                return bstat;
            }
            if (data.Equals(Model_Name.LCP_E5000U) == true)
            {
                return bstat;
            }
            return false;
        }

        /// <summary>
        /// Maps an ID sum to its display name, or to an empty string for any value not in
        /// Model_Iden, including -1 + -1 + -1.
        /// </summary>
        public static string Model_Check_string(int data)
        {
            string ret = "";
            switch (data)
            {
                case (int)Model_Iden.CP_EU4501WN:
                    ret = Model_Name.CP_EU4501WN;
                    break;
                case (int)Model_Iden.CP_EU4501WNJ:
                    ret = Model_Name.CP_EU4501WNJ;
                    break;
                case (int)Model_Iden.HCP_N4501WU:
                    ret = Model_Name.HCP_N4501WU;
                    break;
                case (int)Model_Iden.CP_EU5001WN:
                    ret = Model_Name.CP_EU5001WN;
                    break;
                case (int)Model_Iden.HCP_N5000WU:
                    ret = Model_Name.HCP_N5000WU;
                    break;
                case (int)Model_Iden.LP_EU5002:
                    ret = Model_Name.LP_EU5002;
                    break;
                case (int)Model_Iden.LCP_E5000U:
                    ret = Model_Name.LCP_E5000U;
                    break;
                default:
                    ret = "";
                    break;
            }
            return ret;
        }
    }
}

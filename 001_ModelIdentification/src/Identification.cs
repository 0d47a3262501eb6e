/*
 * Reads a file of up to 1 MiB, finds the ZIP end-of-central-directory record in it, and
 * XOR-decodes three 16-bit codes and a model name from that record's archive comment.
 * Model_Identification_Processing runs the steps in order: FiletoByte, then ZipOpen, then
 * OEM_ID_Check on Code1007, and finally it builds FileModel_ID. The decoded values come back only
 * through static properties that every call shares and overwrites, so callers read them after a
 * true result. Most failure paths clear those properties with Data_Reset.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Model_Identification
{
    public static class Identification
    {
        #region Property
        /// <summary>
        /// Each code holds a value from 0 to 0xFFFF after a decode and -1 after a reset.
        /// </summary>
        public static int Code1005 { get; set; } = -1;
        public static int Code1006 { get; set; } = -1;
        public static int Code1007 { get; set; } = -1;
        public static string FileModelName { get; set; } = null;
        public static string FileModel_ID { get; set; } = "";

        #endregion
        public static Boolean Model_Identification_Processing(string ZipFile)
        {
            Boolean Result = false;
            //変数リセット
            if(!File.Exists(ZipFile))
            {
                Data_Reset();
                return Result;
            }
            //ファイルをバイト列にする
            byte[] filedata = FiletoByte(ZipFile);
            //変換失敗し、帰ってくるのはnull、returnする
            if (filedata == null)
            {
                // Data_Reset is not called here, so after an oversized or unreadable file the
                // values from an earlier call stay.
                return Result;
            }
            //Zipを開く、データ解析
            if (!ZipOpen(filedata))
            {
                Data_Reset();
                return Result;
            }
            //チェック
            if (!OEM_ID_Check((UInt16)Code1007))
            {
                Data_Reset();
                return Result;
            }
            // X4 gives exactly four uppercase hex digits per code, so the ID is always 12
            // characters: 0x1234, 0xAB and 0x12 give "123400AB0012".
            FileModel_ID = Code1005.ToString("X4") + Code1006.ToString("X4") + Code1007.ToString("X4");
            return true;
        }
        private static byte[] FiletoByte(string FileName)
        {
            FileStream fs = null;
            byte[] buffer = null;
            FileInfo file_info = new FileInfo(FileName);
            // Files larger than 1048576 bytes are refused before the file is opened.
            if(file_info.Length>1048576)
            {
                return buffer;
            }
            try
            {
                fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
            }
            catch (System.Exception)
            {
                buffer = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
           
            return buffer;
        }
        private static bool ZipOpen(byte[] data)
        {
            //先頭pos
            Boolean Result = false;

            int pos = 0;
            //先頭detect
            bool isFindStart = false;
            // Looks for the first 50 4B 05 06 signature, scanning from the start; the bound keeps
            // pos + 3 inside the array, and input shorter than four bytes finds nothing.
            for (int i = 0; i < data.Length - 3; i++)
            {
                if (data[pos] == 0x50
                    && data[pos + 1] == 0x4B
                    && data[pos + 2] == 0x05
                    && data[pos + 3] == 0x06)
                {
                    isFindStart = true;
                    break;
                }
                pos++;
            }
            if (isFindStart == false)
            {
                return Result;
            }
            // Skips the signature and the 16 bytes of disk numbers, entry counts, directory size
            // and directory offset, which lands on the 2-byte comment length.
            long ptr = (pos + 4);
            ptr += 16;
            if (!IsInRange(data, ptr, 2))
            {
                return Result;
            }
            // The two length bytes are added together, not combined, so a length of 96 stored as
            // 60 00 passes.
            if (data[ptr] + data[ptr + 1] != 0x60)
            {
                return Result;
            }
            ptr += 2;
            if (!IsInRange(data, ptr, 7))
            {
                return Result;
            }
            // Comment bytes 4 to 6 give the ID offset, the name-length key and the name offset;
            // each offset is counted from comment byte 7.
            int IDOffset = data[ptr + 4];
            int NameLengthKey = data[ptr + 5];
            int NameOffset = data[ptr + 6];

            int proSize = 6;
            // The six encoded ID bytes start after the 7 header bytes plus the offset in byte 4.
            // Their XOR key always sits at comment offset 0x3D.
            int EncryptPos = 7 + IDOffset;
            byte[] EncryptData = new Byte[proSize];
            byte[] KeyData = new Byte[proSize];
            byte[] Final_result_Data = new Byte[proSize];

            if (!IsInRange(data, ptr + EncryptPos, proSize) || !IsInRange(data, ptr + 0x3D, proSize))
            {
                return Result;
            }

            for (int i = 0; i < proSize; i++)
            {
                EncryptData[i] = data[ptr + EncryptPos + i];
                KeyData[i] = data[ptr + 0x3D + i];
                Final_result_Data[i] = Convert.ToByte(EncryptData[i] ^ KeyData[i]);
            }
            // Each pair is read high byte first: decoded bytes 12 34 become 34 12 00 00 for
            // BitConverter on a little-endian machine, which gives 0x1234. The codes are already
            // set if a later check fails.
            Code1005 = BitConverter.ToInt32(new byte[] { Final_result_Data[1], Final_result_Data[0], 0x00, 0x00 }, 0);
            Code1006 = BitConverter.ToInt32(new byte[] { Final_result_Data[3], Final_result_Data[2], 0x00, 0x00 }, 0);
            Code1007 = BitConverter.ToInt32(new byte[] { Final_result_Data[5], Final_result_Data[4], 0x00, 0x00 }, 0);

            //file_name
            if (!IsInRange(data, ptr + (7 + NameOffset), 1))
            {
                return Result;
            }
            byte FileTypeNameProList = data[ptr + (7 + NameOffset)];
            // Example: a length byte of 0x0A with a key of 0x0E gives 4 name bytes. Those bytes
            // are decoded from the same offset, with keys starting at 0x3D + 6 = 0x43, right after
            // the ID key.
            int FileTypeNameLength = FileTypeNameProList ^ NameLengthKey;
            if (!IsInRange(data, ptr + (7 + NameOffset), FileTypeNameLength)
                || !IsInRange(data, ptr + (0x3D + proSize), FileTypeNameLength))
            {
                return Result;
            }

            byte[] FileTypeNameProName = new Byte[FileTypeNameLength];
            byte[] FileTypeNameProKey = new Byte[FileTypeNameLength];
            byte[] FileTypeNameResult = new Byte[FileTypeNameLength];

            for (int i = 0; i < FileTypeNameLength; i++)
            {
                FileTypeNameProName[i] = data[ptr + (7 + NameOffset) + i];
                FileTypeNameProKey[i] = data[ptr + (0x3D + proSize) + i];
                FileTypeNameResult[i] = Convert.ToByte(FileTypeNameProName[i] ^ FileTypeNameProKey[i]);
            }
            // ASCII decoding replaces any byte above 0x7F with '?'.
            FileModelName = System.Text.Encoding.ASCII.GetString(FileTypeNameResult);

            return Result = true;
        }
        private static bool IsInRange(byte[] data, long offset, int length)
        {
            // Offsets are long, so the sum cannot overflow; with a 100-byte buffer, offset 98
            // passes with length 2 and fails with length 3.
            return offset >= 0 && length >= 0 && offset + length <= data.Length;
        }
        private static void Data_Reset()
        {
            Code1005 = -1;
            Code1006 = -1;
            Code1007 = -1;
            FileModelName = "";
            FileModel_ID = "";
        }
        //先頭8bitが　0x00,0x02,0x10,0x12ので、TRUE
        public static bool OEM_ID_Check(UInt16 data)
        {
            // On a little-endian machine get_data[0] is the low-order byte, so 0x1D12 passes
            // through its 0x12 and 0x1D13 fails.
            byte[] get_data = BitConverter.GetBytes(data);
            switch (get_data[0])
            {
                case 0x00:
                case 0x02:
                case 0x10:
                case 0x12:
                    return true;
                default:
                    break;
            }
            return false;
        }
    }
}

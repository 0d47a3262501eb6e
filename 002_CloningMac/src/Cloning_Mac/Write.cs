/*
 * Runs the write-side and password operations against a device, each over its own FTP_Client
 * connection opened for the given address and closed with End_Socket once its steps are done.
 * Write_Load uploads the file at WriteFilePath as the cloning data and waits for the device to
 * apply it. The other public methods switch the transfer mode, reboot and wait for standby, reset,
 * read or write the password archive, and upload, fetch or delete authenticated.txt. Asynchronous
 * FTP_Client calls are mostly waited on with .Result, so these methods block their caller.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;

using AppKit;
using Foundation;
using CoreFoundation;

namespace Cloning_Mac
{
    public class Write
    {
        // FTP ｸﾗｽ定義
        private FTP_Client FTP;
        // View定義
        private ViewController View;
        // IP ｱﾄﾞﾚｽ
        private string IPAddr;

        /// <summary>
        /// First Caches directory of the user domain, read once in the constructor; Read_Password
        /// builds its local file paths from it.
        /// </summary>
        private string CachesPath;

        // ｱﾌﾟﾘｹｰｼｮﾝ格納位置
        private string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// Handed to the FTP_Client created by Write_Load, which uploads this file as pj_data.zip.
        /// </summary>
        public string WriteFilePath;

        public Write()
        {
            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            CachesPath = CachesPaths[0];

            // Used only by Write_Password, which calls ConfirmAuthenticatedFile when an
            // authenticated.txt was fetched from the device.
            View = new ViewController();
        }

        /*'******************************************************************************
            *
            *     機　能 :   書き込み初期化
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Write_Load(string IPAddr)
        {
            bool ret = false;
            this.IPAddr = IPAddr;

            string.Format("Write_Load(Received IP address：{0})", IPAddr);

            FTP = new FTP_Client(IPAddr);
            // Has to be copied before Cloning_Write runs, since FTP_Data_PutAsync reads the path
            // from the client object.
            FTP.WriteFilePath = WriteFilePath;

            if (!FTP.FTP_init()) {
                return ret;
            }
            ret = Cloning_Write();
            FTP.End_Socket();
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   書き込み ﾃﾞｰﾀ読み込み・書き込み処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        private bool Cloning_Write()
        {
            // Order is FTP_On, upload, FTP_Off, then the write command and its status poll, so the
            // write command is sent only once FTP is switched off. The cloning transfer mode is
            // left as it is; TransferMode_ON and TransferMode_OFF set it over their own
            // connections. Failures after FTP_Off return false with no further reset.
            bool ret = false;

            if (!FTP.FTP_On()) {
                return ret;
            }

            if (!FTP.FTP_Data_PutAsync().Result) {
                FTP.FTP_Off();
                return ret;
            }

            if (!FTP.FTP_Off()) {
                return ret;
            }

            if (!FTP.Cloning_data_write()) {
                return ret;
            }

            if (!FTP.Cloning_Data_Write_StateAsync().Result) {
                return ret;
            }
            ret = true;
            return ret;
        }

        public bool CPUReboot(string IP)
        {
            // Returns true only if the reboot command is accepted and the power state then reads 0
            // within the standby poll of about two minutes.
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.Main_CPU_Reboot())
            {
                cFTP.End_Socket();
                return ret;
            }
            if (cFTP.PowerStatus_StandbyAsync().Result) {
                ret = true;
            }
            cFTP.End_Socket();
            return ret;
        }

        public bool TransferMode_ON(string IP)
        {
            // Fails when the device is not in mode 0, since CTrans_On writes only from that state;
            // any exception inside is caught and gives false.
            bool ret = false;
            try {
                if (IP == "") {
                    return ret;
                }
                FTP_Client cFTP = new FTP_Client(IP);
                if (!cFTP.FTP_init()) {
                    return ret;
                }

                if (!cFTP.CTrans_On()) {
                    cFTP.End_Socket();
                    return ret;
                }
                ret = true;
                cFTP.End_Socket();
            }
            catch (Exception) {

            }
            return ret;
        }

        public bool TransferMode_OFF(string IP)
        {
            // CTrans_Off writes 0 whatever the current mode, so this also clears a mode that
            // TransferMode_ON left set.
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.CTrans_Off())
            {
                cFTP.End_Socket();
                return ret;
            }
            ret = true;
            cFTP.End_Socket();
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   ﾊﾟｽﾜｰﾄﾞ初期化
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool PasswordReset(string IP)
        {
            bool ret = false;
            if (IP == "")
            {
                return ret;
            }
            FTP_Client cFTP = new FTP_Client(IP);
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.Password_Reset())
            {
                cFTP.End_Socket();
                return ret;
            }
            ret = true;
            cFTP.End_Socket();
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   ﾊﾟｽﾜｰﾄﾞ ﾃﾞｰﾀ読み込み・書き込み処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Read_Password(string IP, ref Password password, ref bool authflag)
        {
            // Fetches the password archive and, when present, authenticated.txt, then lets
            // password.GetPasswordInfo decide the result. authflag is set to whether
            // authenticated.txt was downloaded.
            bool ret = false;
            if (IP == "")
            {
                return ret;
            }

            string CLONING_PASSWORD;
            string PWDEncodingFile;
            string FtpGetFileName;

            // Local copies of these files are deleted first, so none of them can be taken for the
            // data of this call.
            CLONING_PASSWORD = CachesPath + "\\" + "cloning_temporary.zip";
            // ﾊﾟｽﾜｰﾄﾞ暗号化ﾌｧｲﾙがあれば
            if (File.Exists(CLONING_PASSWORD)) {
                // ﾊﾟｽﾜｰﾄﾞ暗号化ﾌｧｲﾙ削除
                File.Delete(CLONING_PASSWORD);
            }
            PWDEncodingFile = CachesPath + "\\" + "cloning_temporary.xml";
            // ﾊﾟｽﾜｰﾄﾞ暗号化解凍ﾌｧｲﾙがあれば
            if (File.Exists(PWDEncodingFile)) {
                // ﾊﾟｽﾜｰﾄﾞ暗号化解凍ﾌｧｲﾙ削除
                File.Delete(PWDEncodingFile);
            }

            FtpGetFileName = CachesPath + "\\authenticated.txt";
            if (File.Exists(FtpGetFileName)) {
                File.Delete(FtpGetFileName);
            }

            FTP_Client cFTP = new FTP_Client(IP);
            cFTP.FTP_init();

            if (!cFTP.FTP_On()) {
                cFTP.End_Socket();
                return ret;
            }

            if (!cFTP.CPass_Get()) {
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }

            if (!cFTP.FTP_Password_GetAsync().Result) {
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }

            // authflag is written whatever the outcome, and a false result does not stop the
            // sequence, so a device without authenticated.txt still goes on to the password step.
            authflag = cFTP.FTP_AuthenticateFile_Get().Result;

            if (!cFTP.FTP_Off()) {
                cFTP.End_Socket();
                return ret;
            }
            // The return value comes from password.GetPasswordInfo after FTP is switched off; a
            // successful download alone does not make it true.
            if (password.GetPasswordInfo()) {
                ret = true;
            }

            cFTP.End_Socket();
            return ret;
        }

        public bool Write_Password(string IP)
        {
            // Uploads the password archive and confirms it with CPass_Set. When the listing does
            // not report authenticated.txt absent (result 0 or -1), the file is fetched first: if
            // fetched, ConfirmAuthenticatedFile returning 2 cancels the write; if not, the
            // connection is closed and a new one opened with FTP on before the upload.
            bool ret = false;
            if (IP == "")
            {
                return ret;
            }
            FTP_Client cFTP = new FTP_Client(IP);
            cFTP.FTP_init();

            if (!cFTP.FTP_On()) {
                cFTP.End_Socket();
                return ret;
            }

            System.Threading.Thread.Sleep(300);
            if (Cloning_Send.Cloning_Get_FileDirectory(IP, "authenticated.txt") != 1) {
                bool aflag;
                aflag = cFTP.FTP_AuthenticateFile_Get().Result;
                if (aflag) {
                    if (View.ConfirmAuthenticatedFile()==2) {
                        cFTP.FTP_Off();
                        cFTP.End_Socket();
                        return ret;
                    }
                } else {
                    cFTP.FTP_Off();
                    cFTP.End_Socket();
                    cFTP = null;
                    cFTP = new FTP_Client(IP);
                    cFTP.FTP_init();

                    if (!cFTP.FTP_On()) {
                        cFTP.End_Socket();
                        return ret;
                    }
                }
            }

            if (!cFTP.FTP_Password_PutAsync().Result) {
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }

            // If CPass_Set fails, CPass_Get is sent and CPass_Set tried once more; a failure of
            // either ends with false after FTP is switched off.
            if (!cFTP.CPass_Set()) {
                if (cFTP.CPass_Get()) {
                    if (!cFTP.CPass_Set()) {
                        cFTP.FTP_Off();
                        cFTP.End_Socket();
                        return ret;
                    }
                } else {
                    cFTP.FTP_Off();
                    cFTP.End_Socket();
                    return ret;
                }
            }

            if (!cFTP.FTP_Off()) {
                cFTP.End_Socket();
                return ret;
            }
            ret = true;
            cFTP.End_Socket();
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ ﾃﾞｰﾀ書き込み処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Write_AuthenticatedFile(string IP)
        {
            // Uploads Caches/authenticated.txt between FTP_On and FTP_Off over a connection of its
            // own.
            bool ret = false;
            if (IP == "")
            {
                return ret;
            }
            FTP_Client cFTP = new FTP_Client(IP);
            cFTP.FTP_init();

            if (!cFTP.FTP_On()) {
                cFTP.End_Socket();
                return ret;
            }

            if (!cFTP.FTP_AuthenticateFile_PutAsync().Result) {
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }

            if (!cFTP.FTP_Off()) {
                cFTP.End_Socket();
                return ret;
            }
            ret = true;
            cFTP.End_Socket();
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ ﾃﾞｰﾀ削除処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> Delete_AuthenticatedFileAsync(string IP)
        {
            // Returns the delete result; when FTP_Off fails, that result is returned as it stands.
            bool ret = false;
            if (IP == "") {
                return ret;
            }
            FTP_Client cFTP = new FTP_Client(IP);
            cFTP.FTP_init();

            if (!cFTP.FTP_On()) {
                cFTP.End_Socket();
                return ret;
            }

            ret = await cFTP.FTP_AuthenticateFile_DeleteAsync();

            if (!cFTP.FTP_Off()) {
                cFTP.End_Socket();
                return ret;
            }
            cFTP.End_Socket();
            if (!ret) {
                return ret;
            }

            ret = true;
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ ﾃﾞｰﾀ読み込み処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Read_AuthenticatedFile(string IP, ref bool authflag)
        {
            // authflag is written only when the listing does not report the file absent, so on a
            // result of 1 the caller's value stays unchanged. The return value tells only whether
            // FTP could be switched on and off, not whether the file was fetched.
            bool ret = false;
            if (IP == "") {
                return ret;
            }
            FTP_Client cFTP = new FTP_Client(IP);
            cFTP.FTP_init();

            if(!cFTP.FTP_On()) {
                cFTP.End_Socket();
                return ret;
            }
            System.Threading.Thread.Sleep(300);
            if (Cloning_Send.Cloning_Get_FileDirectory(IP, "authenticated.txt") != 1) {
                authflag = cFTP.FTP_AuthenticateFile_Get().Result;
            }

            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }

            ret = true;
            cFTP.End_Socket();
            return ret;
        }
    }
}

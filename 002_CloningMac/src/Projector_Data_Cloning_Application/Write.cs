/*
 * Carries out projector cloning steps for one IP address by calling FTP_Client methods in a fixed
 * order and reporting success as a bool. Write_Load uploads a cloning data file and has the device
 * apply it. Each other public method opens its own client for one short job: transfer mode, CPU
 * reboot, password reset, or moving password and authentication files. A method stops at its first
 * failing step and returns false. After a successful FTP_On, a later failure in the shown methods
 * sends FTP_Off before End_Socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Projector_Data_Cloning_Application
{
    class Write
    {
        /// <summary>
        /// Client used by Write_Load and Cloning_Write; each Write_Load call replaces it with a new
        /// one for the given address.
        /// </summary>
        private FTP_Client FTP = null;
        private String IPAddr = null;
        /// <summary>
        /// Must be set before Write_Password reaches a device that has an authentication file,
        /// because ConfirmAuthenticatedFile is called on it there.
        /// </summary>
        public Main _main = null;
        /// <summary>
        /// Must be assigned before Write_Load, which copies it onto the client that FTP_Data_Put
        /// then uploads.
        /// </summary>
        public String WriteFilePath;

        /// <summary>
        /// 実行ファイルのパスを取得する
        /// </summary>
        private String exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Write()
        {
        }

        /// <summary>
        /// Cloningデータファイル書込み処理のロード
        /// </summary>
        public bool Write_Load(String IPAddr)
        {
            bool result = false;
            this.IPAddr = IPAddr;

            String text = String.Format("Write_Load(Received IP address：{0})", IPAddr);

            // A new client is built on every call, so no connection state carries over from an
            // earlier Write_Load.
            FTP = new FTP_Client(IPAddr);

            FTP.WriteFilePath = WriteFilePath;

            //Clientを取得
            if (!FTP.FTP_init())
            {
                // When FTP_init fails, this returns false without calling End_Socket.
                return result;
            }

            //書込み処理を開始
            result = Cloning_Write();

            //Socket通信切断
            FTP.End_Socket();

            // End_Socket above runs whether Cloning_Write succeeded or not, so the result reflects
            // only the write sequence.
            return result;
        }

        /// <summary>
        /// The order is fixed: log in with FTP_On, upload the file, log off, then tell the device
        /// to start writing and poll for the write state. The write command comes after FTP_Off, so
        /// the upload is finished before the device reads it. The first failing step stops the
        /// rest; a failed upload still logs off. Socket cleanup is left to Write_Load.
        /// </summary>
        private bool Cloning_Write()
        {
            bool ret = false;

            //FTP処理Onコマンド送信
            if (!FTP.FTP_On())
            {
                return ret;
            }

            //FTP処理(データ書込み処理を送信)
            if (!FTP.FTP_Data_Put())
            {
                FTP.FTP_Off();
                return ret;
            }

            //FTP処理Offコマンド送信
            if (!FTP.FTP_Off())
            {
                return ret;
            }

            //データ書込み開始
            if (!FTP.Cloning_data_write())
            {
                return ret;
            }

            //データ書込み状態確認
            if (!FTP.Cloning_Data_Write_State())
            {
                return ret;
            }

            ret = true;//正常終了

            return ret;
        }

        /// <summary>
        /// Sends the reboot command, then succeeds only if PowerStatus_Standby reports true on the
        /// same connection. An empty IP returns false without connecting; the check does not catch
        /// null.
        /// </summary>
        public bool CPUReboot(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.Main_CPU_Reboot())
            {
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            // A rejected reboot command already closed the socket and returned above, so this
            // standby check only runs after the device accepted it.
            if (cFTP.PowerStatus_Standby() == true)
            {
                ret = true;
            }
            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Turns cloning transfer mode on through CTrans_On on a connection of its own. No FTP_On
        /// login is done here.
        /// </summary>
        public bool TransferMode_ON(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.CTrans_On())
            {
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Counterpart of TransferMode_ON using CTrans_Off, with the same connect, send, and close
        /// pattern.
        /// </summary>
        public bool TransferMode_OFF(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.CTrans_Off())
            {
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Sends Password_Reset on its own connection and returns true only if the device accepted
        /// it.
        /// </summary>
        public bool PasswordReset(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            if (!cFTP.FTP_init())
            {
                return ret;
            }

            if (!cFTP.Password_Reset())
            {
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Downloads the password file and fills password through GetPasswordInfo. authflag is
        /// written before logoff, so it can hold a value even when the method returns false.
        /// </summary>
        public bool Read_Password(String IP, ref Password password, ref bool authflag)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            // zip削除
            String zipPath = Path.GetDirectoryName(Path.GetTempPath()) + "\\" + "cloning_temporary.zip";
            // Paths come from the temp directory with its trailing separator removed by
            // GetDirectoryName and then added back, e.g. "C:\Temp\" becomes
            // "C:\Temp\cloning_temporary.zip".
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            // xml削除
            String xmlPath = Path.GetDirectoryName(Path.GetTempPath()) + "\\" + "cloning_temporary.xml";
            if (File.Exists(xmlPath))
            {
                File.Delete(xmlPath);
            }
            // 認証ファイル削除
            String authenticatedPath = Path.GetDirectoryName(Path.GetTempPath()) + "\\" + "authenticated.txt";
            if (File.Exists(authenticatedPath))
            {
                File.Delete(authenticatedPath);
            }


            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            cFTP.FTP_init();

            // ログインコマンド発行
            if (!cFTP.FTP_On())
            {
                // The login failed, so there is no session to log off; only the socket is closed.
                cFTP.End_Socket();
                return ret;
            }

            // コマンドポートを変更する
            if (!cFTP.CPass_Get())
            {
                // Runs CPass_Get before the password download. In Write_Password, CPass_Set comes
                // after the upload instead.
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }
           
            // パスワードファイル取得
            if (!cFTP.FTP_Password_Get())
            {
                cFTP.FTP_Off();
                cFTP.End_Socket();
                return ret;
            }

            // 認証ファイルの存在チェック
            authflag = cFTP.FTP_AuthenticateFile_Get();

            // ログオフコマンド発行
            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }


            // The password info is only read after a successful logoff, so a failed FTP_Off
            // returns false even if the download worked.
            if (password.GetPasswordInfo() == true)
            {
                ret = true;
            }

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Uploads the password file, then runs CPass_Set. If the device already has an
        /// authentication file, the user is asked first, and Cancel logs off and returns false
        /// before anything is sent.
        /// </summary>
        public bool Write_Password(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            cFTP.FTP_init();

            // ログインコマンド発行
            if (!cFTP.FTP_On())
            {
                cFTP.End_Socket();
                return ret;
            }

            //認証ファイルの存在チェック
            if (cFTP.FTP_AuthenticateFile_Get())
            {
                // ConfirmAuthenticatedFile returns an int that is compared with
                // DialogResult.Cancel cast to int.
                if (_main.ConfirmAuthenticatedFile() == (int)DialogResult.Cancel)
                {
                    cFTP.FTP_Off();
                    //Socket通信切断
                    cFTP.End_Socket();
                    return ret;
                }
            }


            // パスワードファイル送信
            if (!cFTP.FTP_Password_Put())
            {
                cFTP.FTP_Off();
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            // コマンドポートを変更する
            if (!cFTP.CPass_Set())
            {
                cFTP.FTP_Off();
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            // ログオフコマンド発行
            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// Uploads the authentication file inside one login and logoff session.
        /// </summary>
        public bool Write_AuthenticatedFile(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            cFTP.FTP_init();

            // ログインコマンド発行
            if (!cFTP.FTP_On())
            {
                cFTP.End_Socket();
                return ret;
            }

            //認証ファイル送信
            if (!cFTP.FTP_AuthenticateFile_Put())
            {
                cFTP.FTP_Off();
                //Socket通信切断
                cFTP.End_Socket();
                return ret;
            }

            // ログオフコマンド発行
            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// True means login and logoff both succeeded. The outcome of FTP_AuthenticateFile_Delete
        /// does not change the result.
        /// </summary>
        public bool Delete_AuthenticatedFile(String IP)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            cFTP.FTP_init();

            // ログインコマンド発行
            if (!cFTP.FTP_On())
            {
                cFTP.End_Socket();
                return ret;
            }

            //認証ファイル削除
            cFTP.FTP_AuthenticateFile_Delete();

            // ログオフコマンド発行
            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }

            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }

        /// <summary>
        /// The return value tells whether the login and logoff session worked. authflag tells
        /// whether the authentication file was found, so callers need both values.
        /// </summary>
        public bool Read_AuthenticatedFile(String IP, ref bool authflag)
        {
            bool ret = false;

            if (IP == "")
            {
                return ret;
            }

            FTP_Client cFTP = new FTP_Client(IP);

            //接続Socket開始
            cFTP.FTP_init();

            // ログインコマンド発行
            if (!cFTP.FTP_On())
            {
                cFTP.End_Socket();
                return ret;
            }

            //認証ファイルの存在チェック
            authflag = cFTP.FTP_AuthenticateFile_Get();

            // ログオフコマンド発行
            if (!cFTP.FTP_Off())
            {
                cFTP.End_Socket();
                return ret;
            }

            // authflag was already set before FTP_Off, so a logoff failure returns false with
            // authflag still updated.
            ret = true;

            //Socket通信切断
            cFTP.End_Socket();

            return ret;
        }
    }
}

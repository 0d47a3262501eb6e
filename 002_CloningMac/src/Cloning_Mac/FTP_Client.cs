/*
 * Drives a device's cloning transfer over two channels: control commands sent through one
 * PJCommand object, and file transfers made with the static helpers in Cloning_Send. The instance
 * builds its PJCommand for the destination address; FTP_init must succeed before the command
 * methods can work, and End_Socket closes the connection when the caller is done. Command methods
 * return false when the PJCommand or its socket is missing, and the polling methods wait in 500 ms
 * steps for a device status. The FTP methods move fixed-name files between the user Caches folder
 * and the server root, trying up to three times (five for the delete) but repeating only after a
 * -5 result.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using CoreFoundation;
using Foundation;

namespace Cloning_Mac
{
    public class FTP_Client
    {
        /// <summary>
        /// Used both for the command connection and as the FTP host; the FTP transfer methods
        /// return false at once when it is empty.
        /// </summary>
        private string destIPAddress;

        // FTP通信用ポート番号(データ送受信)
        private const int TCP_PORT_9720 = 9720;
        // 一時ｸﾛｰﾝ保存用のファイル名
        private const string Cloning_FileName = "pj_data.zip";

        // ｸﾛｰﾉﾝｸﾞﾊﾟｽﾜｰﾄﾞ 暗号化状態のﾌｧｲﾙ名
        private const string Cloning_Password_FileName = "cloning_temporary.zip";

        // プロジェクターコマンド制御クラス
        private PJCommand pjCom;

        //接続待機用のManualResetEvent
        private ManualResetEvent connTimeout = new ManualResetEvent(false);

        /// <summary>
        /// Local file that FTP_Data_PutAsync copies into the Caches folder as pj_data.zip before
        /// uploading; it has to be set before that call.
        /// </summary>
        public string WriteFilePath;

        public FTP_Client(string destIPAddress)
        {
            this.destIPAddress = destIPAddress;
            // FTP_init calls PJCommand_init on this object, and every command method below goes
            // through it.
            pjCom = new PJCommand(destIPAddress);
        }
        /// <summary>
        /// Returns false when PJCommand_init fails, true otherwise.
        /// </summary>
        public bool FTP_init()
        {
            bool ret = false;
            // 通信初期化
            if (!pjCom.PJCommand_init()) {
                return ret;
            }
            ret = true;
            return ret;
        }

        /*'******************************************************************************
         *
         *     機　能 :   ソケット接続成功コールバック
         *     引　数 :
         *
         *     備　考 :
         *
         *******************************************************************************/
        private void ConnectCallback(IAsyncResult ar)
        {
            //timeoutで待機しているスレッドを解除
            connTimeout.Set();
        }

      /*'******************************************************************************
       *
       *     機　能 :   ソケット切断
       *
       *     備　考 :
       *
       *******************************************************************************/
       public void End_Socket()
       {
            // Only the command connection is closed here; FTP requests are opened and closed
            // within each Cloning_Send call.
            pjCom.Close_Socket();
       }

        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞ転送シーケンス 開始
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool CTrans_On()
        {
            // Enters the cloning transfer mode only from mode 0: the current mode is read first,
            // and 1 is written only when that read succeeds and returns 0. Any other value, for
            // example a 1 already written by an earlier CTrans_On, makes this return false without
            // writing anything.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 0;
                    wStatus = pjCom.GetCloningTransferMode(ref wVal);
                    string nores;
                    nores = string.Format("Cloning transfer mode(Get): {0}, val: {1}", wStatus, wVal);
                    if (wStatus == false) {
                        ret = false;
                        return ret;
                    }
                    if (wVal == 0) {
                        wVal = 1;
                        wStatus = pjCom.SetCloningTransferMode(wVal);
                        nores = string.Format("Cloning transfer mode(Set:1): {0}", wStatus);
                        ret = wStatus;
                    } else {
                        ret = false;
                    }
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   FTP転送 許可
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool FTP_On()
        {
            // Writes 4 to the FTP mode setting, which FTP_Off resets to 0; the result is the
            // command's status alone.
            bool ret = false;
            if (pjCom != null) {
                if (pjCom.GetSocket() != null) {
                    bool wStatus;
                    ushort wVal = 0;
                   wVal = 4;
                    wStatus = pjCom.SetFtpMode(wVal);
                    string nores;
                    nores = string.Format("FTP On(Set:4): {0}", wStatus);
                    ret = wStatus;
                }
            }

            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾃﾞｰﾀ読み込み
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Cloning_Data_Read()
        {
            // Sends the data-read command with value 0 and returns; Read.Cloning_Read then polls
            // Cloning_Data_Read_StateAsync to learn when the device has finished.
            bool ret = false;
            if (pjCom != null) {
                if (pjCom.GetSocket() != null) {
                    bool wStatus;
                    ushort wVal = 0;
                    wStatus = pjCom.SetCloningDataRead(wVal);
                    string nores;
                    nores = string.Format("Cloning_Data_Read(Set:0): {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
         *
         *     機　能 :   ｸﾛｰﾆﾝｸﾞﾃﾞｰﾀ読み込み 状態取得
         *
         *     備　考 :
         *
         *******************************************************************************/
        public async Task<bool> Cloning_Data_Read_StateAsync()
        {
            // Polls the read status up to 120 times with 500 ms between polls, so about 60 seconds
            // at most. A status of 3 ends with false, 0 or 2 ends with true, and any other value
            // keeps polling. Failed reads are counted without reset, and the fourth one ends the
            // loop with false; running out of polls also returns false.
            bool ret = false;
            if (pjCom != null) {
                if (pjCom.GetSocket() != null) {
                    int count = 0;
                    int breakCount = 0;
                    bool wStatus;
                    ushort wVal = 0;
                    string nores;
                    while (count < 120) {
                        wVal = 0;
                        wStatus = pjCom.GetCloningDataReadStatus(ref wVal);
                        nores = string.Format("Cloning_Data_Read_State(Get): {0}, val: {1}", wStatus, wVal);
                        if (wStatus == true) {
                            if (wVal == 3) {
                                ret = false;
                                break;
                            } else if (wVal == 0 || wVal == 2) {
                                ret = true;
                                break;
                            }
                        } else {
                            if (++breakCount > 3) {
                            break;
                            }
                        }
                        count++;
                        await Task.Delay(500);  //500ﾐﾘ秒ｳｪｲﾄ
                    }
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   FTP転送 禁止
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool FTP_Off()
        {
            // Writes 0 to the FTP mode setting, undoing FTP_On; the read and write sequences call
            // this after their FTP transfers.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 0;
                    wStatus = pjCom.SetFtpMode(wVal);
                    string nores;
                    nores = string.Format("FTP Off(Set:0): {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞ転送シーケンス 終了
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool CTrans_Off()
        {
            // Writes 0 whatever the current mode is, which puts the device back into the state
            // CTrans_On requires before it will write 1.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 0;
                    wVal = 0;
                    wStatus = pjCom.SetCloningTransferMode(wVal);
                    string nores;
                    nores = string.Format("Cloning transfer mode(Set:0): {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾃﾞｰﾀ書き込み完了通知
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Cloning_data_write()
        {
            // Sends the data-write command with value 0; Write.Cloning_Write sends it after the
            // upload and FTP_Off, then polls Cloning_Data_Write_StateAsync for the outcome.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 0;
                    wVal = 0;
                    wStatus = pjCom.SetCloningDataWrite(wVal);
                    string nores;
                    nores = string.Format("Cloning_Data_Write(Set): {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾃﾞｰﾀ書き込み 状態
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> Cloning_Data_Write_StateAsync()
        {
            // Same polling as Cloning_Data_Read_StateAsync, about 60 seconds at most with the
            // fourth failed read giving up, except that status 4 also counts as finished alongside
            // 0 and 2.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    int count = 0;
                    int breakCount = 0;
                    bool wStatus;
                    ushort wVal = 0;
                    string nores;
                    while (count < 120) {
                        wVal = 0;
                        wStatus = pjCom.GetCloningDataWriteStatus(ref wVal);
                        nores = string.Format("Cloning_Data_Write_State(Get): {0}, val: {1}", wStatus, wVal);
                        if (wStatus == true) {
                            if (wVal == 3) {
                                ret = false;
                                break;
                            } else if (wVal == 0 || wVal == 2 || wVal == 4) {
                                ret = true;
                                break;
                            }
                        } else {
                            if (++breakCount > 3) {
                                break;
                            }
                        }
                        count++;
                        await Task.Delay(500);     //500ﾐﾘ秒ｳｪｲﾄ
                    }
                }
            }
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾊﾟｽﾜｰﾄﾞ 要求
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool CPass_Get()
        {
            // Sends the password request with value 0, while CPass_Set sends the same command with
            // 1. Read_Password calls this before downloading cloning_temporary.zip, and
            // Write_Password uses it before retrying a failed CPass_Set.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 0;
                    wStatus = pjCom.SetCloningPasswordRequest(wVal);
                    string nores;
                    nores = string.Format("CPass_Get_Request: {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞ暗号化ﾊﾟｽﾜｰﾄﾞﾃﾞｰﾀ書き込み完了
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool CPass_Set()
        {
            // Value 1 on the command CPass_Get uses; Write_Password sends it after
            // cloning_temporary.zip has been uploaded.
            bool ret = false;
            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    ushort wVal = 1;
                    wStatus = pjCom.SetCloningPasswordRequest(wVal);
                    string nores;
                    nores = string.Format("CPass_Set: {0}", wStatus);
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   CPU再起動 実行
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Main_CPU_Reboot()
        {
            // Only sends the reboot command; Write.CPUReboot follows it with
            // PowerStatus_StandbyAsync to wait until the device reports power state 0.
            bool ret = false;

            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    wStatus = pjCom.ExeMainCPUReboot();
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾊﾟｽﾜｰﾄﾞ初期化
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Password_Reset()
        {
            bool ret = false;

            if (pjCom != null)
            {
                if (pjCom.GetSocket() != null)
                {
                    bool wStatus;
                    wStatus = pjCom.ExeCloningPasswordReset();
                    ret = wStatus;
                }
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   電源状態確認(スタンバイ状態)
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> PowerStatus_StandbyAsync()
        {
            // Polls the power state up to 240 times at 500 ms, about two minutes, until it reads
            // 0. Unlike the other pollers, the error count is reset by every successful read, so
            // only 10 failed reads in a row end the wait early with false.
            bool ret = false;
            int count = 0;
            bool wStatus;
            ushort wVal = 0;
            string nores;
            int ErrCnt = 0;

            while (count < 240) {
                wStatus = pjCom.GetPower(ref wVal);
                nores = string.Format("GetPower: {0}, val: {1}", wStatus, wVal);
                if (wStatus == true) {
                    ErrCnt=0;
                    if (wVal == 0) {
                        ret = true;
                        break;
                    }
                } else {
                    if (++ErrCnt >= 10) {
                        return false;
                    }
                }
                count++;
                await Task.Delay(500);
            }
            return ret;
        }
        /*'******************************************************************************
            *
            *     機　能 :   FTPﾃﾞｰﾀ 受取処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_Data_GetAsync()
        {
            // Downloads pj_data.zip from the server root into the user Caches folder, replacing
            // any local copy; the folder is the first path returned for the user domain with the
            // tilde expanded. The Thread.Sleep before the loop blocks the calling thread, and only
            // the waits between attempts are awaited.
            bool ret = false;
            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            if (destIPAddress.Length == 0) {
                return ret;
            }
            int iRet = -1;
            System.Threading.Thread.Sleep(500);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++)
            {
                // Retry rule shared by the transfer methods: 0 ends with success, -5 waits 300 ms
                // and tries again, any other code ends at once. If all three attempts return -5,
                // the method returns false after two waits.
                iRet = Cloning_Send.Cloning_Send_DownloadFile(destIPAddress, CachesDirectory, Cloning_FileName);
                string nores;
                nores = string.Format("FTPDownload: {0}", iRet);
                if (iRet == 0)
                {
                    break;
                }
                else
                {
                    if (iRet != -5)
                    {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if(iRet != 0) {
                return ret;
            }

            ret = true;

            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   FTPﾃﾞｰﾀ 配信処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_Data_PutAsync()
        {
            // Uploads the file named by WriteFilePath under the fixed name pj_data.zip, through a
            // copy in the Caches folder.
            bool ret = false;
            if (destIPAddress.Length == 0) {
                return ret;
            }
            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            // File.Copy without overwrite throws when the target exists, so an earlier pj_data.zip
            // is deleted first; an exception from either call, or from a null WriteFilePath,
            // reaches the caller instead of becoming false.
            if (File.Exists(CachesDirectory + "/" + "pj_data.zip")) {
                File.Delete(CachesDirectory + "/" + "pj_data.zip");
            }
            File.Copy(WriteFilePath, CachesDirectory + "/" + "pj_data.zip");

            int iRet = -1;
            await Task.Delay(500);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++)
            {
                // The upload helper returns -5 for every failure after the URI is built, so here
                // any failed attempt is retried until three have been made.
                iRet = Cloning_Send.Cloning_Send_UploadFile(destIPAddress, CachesDirectory, Cloning_FileName);
                string nores;
                nores = string.Format("FTPUpload: {0}", iRet);
                if (iRet == 0)
                {
                    break;
                }
                else
                {
                    if (iRet != -5)
                    {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if(iRet != 0) {
                return ret;
            }

            ret = true;

            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾊﾟｽﾜｰﾄﾞ暗号化ﾃﾞｰﾀ 受取処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_Password_GetAsync()
        {
            // Downloads cloning_temporary.zip into the Caches folder with the same three-attempt
            // rule as FTP_Data_GetAsync.
            bool ret = false;

            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            if (destIPAddress.Length == 0) {
                return ret;
            }
            int iRet = -1;
            System.Threading.Thread.Sleep(300);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++)
            {
                iRet = Cloning_Send.Cloning_Send_DownloadFile(destIPAddress, CachesDirectory, Cloning_Password_FileName);
                string nores;
                nores = string.Format("FTP_Password_Get: {0}", iRet);
                if (iRet == 0)
                {
                    break;
                }
                else
                {
                    if (iRet != -5)
                    {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if(iRet != 0) {
                return ret;
            }

            ret = true;
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   ｸﾛｰﾆﾝｸﾞﾊﾟｽﾜｰﾄﾞ暗号化ﾃﾞｰﾀ 配信処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_Password_PutAsync()
        {
            // Uploads Caches/cloning_temporary.zip; the file has to be there before this call, as
            // nothing in this method creates it.
            bool ret = false;
            if (destIPAddress.Length == 0) {
                return ret;
            }
            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            int iRet = -1;
            System.Threading.Thread.Sleep(500);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++) {
                // The blocking upload runs on a thread-pool thread via Task.Run, so the caller's
                // thread is not held during the transfer, unlike the other transfer methods here.
                iRet = await Task<int>.Run(() =>
                {
                    return Cloning_Send.Cloning_Send_UploadFile(destIPAddress, CachesDirectory, Cloning_Password_FileName);
                });
                string nores;
                nores = string.Format("FTP_Password_Put: {0}", iRet);

                if (iRet == 0) {
                    break;
                } else {
                    if (iRet != -5) {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if (iRet != 0) {
                return ret;
            }

            ret = true;
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ 受取処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_AuthenticateFile_Get()
        {
            // Downloads authenticated.txt only after the root listing shows it. A failed listing
            // (-1) becomes -5 so it is retried, and a listing without the file sets -1 and stops,
            // so the method returns false both when the file is absent and when it cannot be
            // fetched.
            bool ret = false;

            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            if (destIPAddress.Length == 0) {
                return ret;
            }
            int iRet = -1;
            int iFGet;
            System.Threading.Thread.Sleep(500);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++) {
                iFGet = Cloning_Send.Cloning_Get_FileDirectory(destIPAddress, "authenticated.txt");
                if (iFGet == 0) {
                    // A 100 ms pause separates the listing request from the download request.
                    System.Threading.Thread.Sleep(100);
                    iRet = Cloning_Send.Cloning_Send_DownloadFile(destIPAddress, CachesDirectory, "authenticated.txt");
                    string nores;
                    nores = string.Format("FTP_AuthenticateFile_Get: {0}", iRet);
                } else if (iFGet == -1) {
                    iRet = -5;
                } else if (iFGet == 1) {
                // 認証ﾌｧｲﾙが無いときは遷移なしとする
                    iRet = -1;
                    break;
                }

                if (iRet == 0)
                {
                    break;
                }
                else
                {
                    if (iRet != -5)
                    {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if(iRet != 0) {
                return ret;
            }

            ret = true;

            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ 配信処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_AuthenticateFile_PutAsync()
        {
            // Uploads Caches/authenticated.txt to the server root, retrying only on -5 as the
            // other transfer methods do.
            bool ret = false;
            if (destIPAddress.Length == 0) {
                return ret;
            }
            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            int iRet = -1;
            System.Threading.Thread.Sleep(500);
            // 3回実行する(正常になったらbreak)
            for(int i=0; i < 3; i++) {
                iRet = Cloning_Send.Cloning_Send_UploadFile(destIPAddress, CachesDirectory, "authenticated.txt");
                string nores;
                nores = string.Format("FTP_AuthenticateFile_Put: {0}", iRet);

                if (iRet == 0) {
                    break;
                } else {
                    if (iRet != -5) {
                        break;
                    }
                }
                await Task.Delay(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if (iRet != 0) {
                return ret;
            }

            ret = true;
            return ret;
        }

        /*'******************************************************************************
            *
            *     機　能 :   認証ﾌｧｲﾙ 削除処理
            *
            *     備　考 :
            *
        *******************************************************************************/
        public async Task<bool> FTP_AuthenticateFile_DeleteAsync()
        {
            // Removes authenticated.txt from the server root and counts an already absent file as
            // success. Awaiting a completed task does not yield and the waits use Thread.Sleep, so
            // the whole method runs synchronously on the caller's thread.
            bool ret = false;
            // -1:未確認  0:あり  1:なし  -5:不明
            int Flag = -1;
            await Task.CompletedTask;

            NSSearchPathDirectory ul = NSSearchPathDirectory.CachesDirectory;
            NSSearchPathDomain dm = NSSearchPathDomain.User;
            string[] CachesPaths = NSSearchPath.GetDirectories(ul, dm, true);
            string CachesDirectory = CachesPaths[0];

            if (destIPAddress.Length == 0) {
                return ret;
            }

            int iRet = -1;
            System.Threading.Thread.Sleep(300);
            // 5回実行する(正常になったらbreak)
            for(int i=0; i < 5; i++) {
                // Flag keeps the listing result: once it is 0 or 1 the listing is not repeated,
                // but a failed listing returns -1 and leaves Flag at -1, so the next attempt lists
                // again. Example: two failed listings then a found file give -5, -5, then a delete
                // on the third of the five attempts.
                if (Flag == -1) {
                    Flag = Cloning_Send.Cloning_Get_FileDirectory(destIPAddress, "authenticated.txt");
                }
                if (Flag == 0) {
                System.Threading.Thread.Sleep(100);
                    iRet = Cloning_Send.Cloning_Send_DeleteFile(destIPAddress, "authenticated.txt");
                } else if (Flag == 1) {
                    // With no file on the server there is nothing to delete, so this attempt
                    // counts as done.
                    iRet = 0;
                } else {
                    iRet = -5;
                }

                string nores;
                nores = string.Format("FTP_AuthenticateFile_Delete: {0}", iRet);
                if (iRet == 0) {
                    break;
                } else {
                    if (iRet != -5) {
                        break;
                    }
                }
                System.Threading.Thread.Sleep(300);     //ｳｪｲﾄ300ﾐﾘ秒
            }
            if (iRet != 0) {
                return ret;
            }

            ret = true;
            return ret;
        }
    }
}

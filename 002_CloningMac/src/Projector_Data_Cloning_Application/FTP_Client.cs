/*
 * Drives a projector cloning session over two channels: setting and status commands go through a
 * PJCommand built for the address given to the constructor, and file transfers go through the
 * static Cloning_Mac.Cloning_Send wrappers using the same address. Each command method checks that
 * a command object and socket are present, sends one set or get, and returns true only when that
 * call succeeds. The *_State methods and PowerStatus_Standby poll with half-second sleeps until a
 * finishing value arrives, a count of failed calls is exceeded, or the iteration limit runs out.
 * The FTP_* methods move fixed file names through the system temp directory and retry a transfer
 * up to five times, but only when the transfer returns -5.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.IO;

namespace Projector_Data_Cloning_Application
{
    class FTP_Client
    {
        /******変数⇒IPアドレス・TCPポート番号は クラス共通のためここで定義****/
        private string destIPAddress;
        private const int TCP_PORT_9720 = 9720;
        /// <summary>
        /// Used both as the name of the local copy in the temp directory and as the remote name, so
        /// FTP_Data_Get and FTP_Data_Put read and write the same local file.
        /// </summary>
        private const string Cloning_FileName = "pj_data.zip";
        /// <summary>
        /// Shared by FTP_Password_Get and FTP_Password_Put, so a file downloaded by the first sits
        /// in the temp directory under the name the second uploads.
        /// </summary>
        private const string Cloning_Password_FileName = "cloning_temporary.zip";
        /// <summary>
        /// Built once in the constructor; every command method below goes through this object, and
        /// End_Socket closes its socket.
        /// </summary>
        private PJCommand pjCom;
        /// <summary>
        /// Must be set before FTP_Data_Put, which copies this file into the temp directory as
        /// pj_data.zip before uploading it.
        /// </summary>
        public string WriteFilePath;

        [DllImport("HTCPJCMD.dll")]
        private static extern bool HTCPJCMD_GetCommand(
             PJDraviriaAction Act, 
             int cmdType, 
             int SettingCode, 
             byte[] buffer, 
             int p);


        /// <summary>
        /// These three wrappers return an int code; the callers below treat 0 as success, retry
        /// only on -5 and give up on any other value.
        /// </summary>
        public static int Cloning_Send_DownloadFile(
           string ipAddr,
           string destPath,
           string FileName) => Cloning_Mac.Cloning_Send.Cloning_Send_DownloadFile(ipAddr, destPath, FileName);

        public static int Cloning_Send_UploadFile(
           string ipAddr,
           string srcPath,
           string FileName) => Cloning_Mac.Cloning_Send.Cloning_Send_UploadFile(ipAddr, srcPath, FileName);

        public static int Cloning_Send_DeleteFile(
           string ipAddr,
           string FileName) => Cloning_Mac.Cloning_Send.Cloning_Send_DeleteFile(ipAddr, FileName);


        public FTP_Client(string destIPAddress)
        {
            this.destIPAddress = destIPAddress;
            this.pjCom = new PJCommand(destIPAddress);
        }

        ManualResetEvent connTimeout = new ManualResetEvent(false);

        //-----------PJ共通--------------

        /******メソッド⇒FTP初期化処理****/
        public bool FTP_init()
        {
            bool retval = false;

            // The result of PJCommand_init is passed straight through, so false here means the
            // command side could not be set up.
            if (!this.pjCom.PJCommand_init())
            {
                return retval;
            }

            retval = true;

            return retval;
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.
            connTimeout.Set();
        }

        /******メソッド⇒Socket切断****/
        public void End_Socket()
        {
            // Closes the socket that every command method checks through GetSocket.
            pjCom.Close_Socket();
        }

        //Cloning transfer mode
        //Cloning transfer mode設定
        // 成功:trueを返す
        // 失敗:falseを返す　
        public bool CTrans_On()
        {
            bool retval = false;

            // When there is no command object or no socket, nothing is sent and the method returns
            // false.
            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;

                //値を取得
                res = this.pjCom.GetCloningTransferMode(ref RD_Val);
                string s = string.Format("Cloning transfer mode(Get): {0}, val: {1}", res, RD_Val);

                // A failed read returns false before any write is attempted.
                if (!res)
                {
                    retval = false;
                }
                else if (RD_Val != 0)
                {
                    retval = false;
                }
                else
                {
                    // Writes 1; the method then returns whether that write succeeded.
                    RD_Val = 1;

                    //値を設定
                    res = this.pjCom.SetCloningTransferMode(RD_Val);

                    s = string.Format("Cloning transfer mode(Set:1): {0}", res);

                    retval = res;
                }

            }

            return retval;
        }


        //Cloning transfer mode
        //FTP On設定
        // 成功:trueを返す
        // 失敗:falseを返す　
        public bool FTP_On()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;

                // Sends 4 to SetFtpMode; FTP_Off sends 0 through the same call.
                RD_Val = 4;

                //値を設定
                res = this.pjCom.SetFtpMode(RD_Val);

                string s = string.Format("FTP On(Set:4): {0}", res);

                retval = res;
               

            }

            return retval;
        }

        //Cloning Data Read開始
        public bool Cloning_Data_Read()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;
                
                // Starts the read by sending 0 to SetCloningDataRead; Cloning_Data_Read_State is
                // the method that waits for the outcome.
                RD_Val = 0;

                //値を設定
                res = this.pjCom.SetCloningDataRead(RD_Val);

                string s = string.Format("Cloning_Data_Read(Set:0): {0}", res);

                retval = res;
            }

            return retval;
        }

        //Cloning Data ReadステータスをPj側に問い合わせて返ってきた値が【完了】になるまでループする
        public bool Cloning_Data_Read_State()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                int retryCompletedCheckCnt = 0;
                int retryFailedSocketCnt = 0;
                UInt16 CloningDataReadState = 0;

                // Runs at most 120 passes with a 500 ms sleep after each, so the wait is bounded
                // at roughly 60 seconds plus the time taken by the calls.
                while (retryCompletedCheckCnt < 120)
                {
                    // Cleared before each query so that the value compared below comes from this
                    // pass only.
                    CloningDataReadState = 0;

                    res = this.pjCom.GetCloningDataReadStatus(ref CloningDataReadState);

                    string s = string.Format("Cloning_Data_Read_State(Get): {0}, val: {1}", res, CloningDataReadState);

                    if (res)
                    {
                        // A state of 3 ends the loop with false, and 0 or 2 ends it with true. Any
                        // other value leaves retval false and keeps polling until the limit is
                        // reached.
                        if (CloningDataReadState == 3)
                        {
                            // 失敗
                            retval = false;
                            break;
                        } else if (CloningDataReadState == 0 || CloningDataReadState == 2)
                        {
                            retval = true;
                            break;
                        }
                    }
                    else
                    {
                        // This counter is never reset by a successful query, so the fourth failed
                        // call in total ends the loop with false, even if successful reads came in
                        // between.
                        retryFailedSocketCnt++;

                        if (retryFailedSocketCnt > 3)
                        {
                            // 失敗
                            break;
                        }
                    }

                    // Failed calls also use up one of the 120 passes, because the counter is
                    // incremented on both branches.
                    retryCompletedCheckCnt++;
                    System.Threading.Thread.Sleep(500);  // Wait 0.5秒
                }
            }

            return retval;
        }


        //Cloning transfer mode
        //FTP Off設定
        // 成功:trueを返す
        // 失敗:falseを返す　
        public bool FTP_Off()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;

                RD_Val = 0;

                //値を設定
                res = this.pjCom.SetFtpMode(RD_Val);

                string s = string.Format("FTP Off(Set:0): {0}", res);

                retval = res;
                

            }

            return retval;
        }


        //Cloning transfer mode
        //Cloning transfer mode Off設定
        // 成功:trueを返す
        // 失敗:falseを返す　
        public bool CTrans_Off()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;

                RD_Val = 0;

                //値を設定
                res = this.pjCom.SetCloningTransferMode(RD_Val);

                string s = string.Format("Cloning transfer mode(Set:0): {0}", res);

                retval = res;
                

            }

            return retval;
        }

        //Cloning Data Write開始
        public bool Cloning_data_write()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                UInt16 RD_Val = 0;

                // Sends 0 to SetCloningDataWrite to start the write; Cloning_Data_Write_State
                // waits for the result.
                RD_Val = 0;

                //値を設定
                res = this.pjCom.SetCloningDataWrite(RD_Val);

                string s = string.Format("Cloning_Data_Write(Set): {0}", res);

                retval = res;

            }

            return retval;
        }

        //CloningDataWriteStatusをPj側に問い合わせて返ってきた値が【完了】になるまでループする
        public bool Cloning_Data_Write_State()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;
                int retryCompletedCheckCnt = 0;
                int retryFailedSocketCnt = 0;
                UInt16 CloningDataWriteState = 0;

                // Same bound as the read wait: 120 passes of 500 ms, about 60 seconds at most.
                while (retryCompletedCheckCnt < 120)
                {
                    CloningDataWriteState = 0;

                    res = this.pjCom.GetCloningDataWriteStatus(ref CloningDataWriteState);

                    string s = string.Format("Cloning_Data_Write_State(Get): {0}, val: {1}", res, CloningDataWriteState);

                    if (res)
                    {
                        if (CloningDataWriteState == 3)
                        {
                            // 失敗
                            retval = false;
                            break;
                        }
                        else if (CloningDataWriteState == 0 || CloningDataWriteState == 2 || CloningDataWriteState == 4)
                        {
                            retval = true;
                            break;
                        }
                    }
                    else
                    {
                        // A cumulative count that is not reset on success; the fourth failed query
                        // ends the loop and returns false.
                        retryFailedSocketCnt++;

                        if (retryFailedSocketCnt > 3)
                        {
                            // 失敗
                            break;
                        }
                    }

                    retryCompletedCheckCnt++;
                    System.Threading.Thread.Sleep(500);  // Wait 0.5秒
                }
            }

            return retval;
        }

        ////Cloning Password 開始
        public bool CPass_Get()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;

                UInt16 RD_Val = 0;
                RD_Val = 0;

                // CPass_Get and CPass_Set use the same request call and differ only in the value
                // sent, 0 here and 1 there.
                res = this.pjCom.SetCloningPasswordRequest(RD_Val);

                string s = string.Format("CPass_Get_Request: {0}", res);
                retval = res;

            }

            return retval;
        }

        ////Cloning Password 暗号化リクエスト
        public bool CPass_Set()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                bool res;

                UInt16 RD_Val = 0;

                RD_Val = 1;

                res = this.pjCom.SetCloningPasswordRequest(RD_Val);

                string s = string.Format("CPass_Set: {0}", res);
                retval = res;

            }

            return retval;

        }

        ////Main CPU Reboot  Execute
        public bool Main_CPU_Reboot()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                // Returns whatever ExeMainCPUReboot reports; no wait follows here, so the caller
                // must handle any delay before sending the next command.
                retval = this.pjCom.ExeMainCPUReboot();
                            
            }

            return retval;
        }

        ////Cloning Password Reset  Execute
        public bool Password_Reset()
        {
            bool retval = false;

            if (this.pjCom != null && this.pjCom.GetSocket() != null)
            {
                // Passes through the result of ExeCloningPasswordReset.
                retval = this.pjCom.ExeCloningPasswordReset();
                
            }

            return retval;
        }

        //「Power Status」を確認し、「0：Standby」になるまでループする
        public bool PowerStatus_Standby()
        {
            bool retval = false;

            int retryStandbyStatusCheckCnt = 0;
            UInt16 PowerStatus = 0;
            int retryFailedSocketCnt = 0;

            // Up to 240 passes of 500 ms, which is about 120 seconds, waiting for GetPower to
            // report 0.
            while (retryStandbyStatusCheckCnt < 240)  // 120秒
            {

                // PowerStatus is not cleared between passes, but it is only compared after a
                // successful call.
                bool res = this.pjCom.GetPower(ref PowerStatus);

                string s = string.Format("GetPower: {0}, val: {1}", res, PowerStatus);

                if (res)
                {

                    // Any nonzero power value keeps the loop going, and the method returns false
                    // if 0 is never seen within the limit.
                    if (PowerStatus == 0)
                    {
                        retval = true;
                        break;
                    }
                }
                else
                {
                    retryFailedSocketCnt++;

                    // Allows more failed calls than the cloning waits do: the loop stops on the
                    // tenth failed GetPower call in total, returning false.
                    if (retryFailedSocketCnt >= 10)
                    {
                        // 失敗
                        break;
                    }
                }

                retryStandbyStatusCheckCnt++;
                System.Threading.Thread.Sleep(500);  // Wait 0.5秒
            }

            return retval;
        }

        ////FTP Get zipファイルを取得
        public bool FTP_Data_Get()
        {
            bool retval = false;

            // GetTempPath returns a path ending in a separator, and GetDirectoryName drops it. For
            // example, C:\Temp\ becomes C:\Temp, so the transfer gets a directory without a
            // trailing separator.
            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            // An empty address returns false without attempting any transfer.
            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            // Up to five attempts. For example, codes -5, -5, 0 break on the third attempt with
            // success. Five results of -5 run all five attempts, with a 300 ms sleep after each,
            // and leave -5, which returns false.
            for (int i = 0; i < 5; i++)
            {
                returnVal = Cloning_Send_DownloadFile(this.destIPAddress, FtpPath, Cloning_FileName);

                // FTPログ取得
                string s = string.Format("FTPDownload: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                // Any code other than 0 or -5 stops at once and is not retried.
                if (returnVal != -5 )
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                // returnVal holds the code of the last attempt, so only a final 0 gives true.
                return retval;
            }
                        
            retval = true;

            return retval;
        }


        ////クローニング対象のzipファイルをPjに送信する
        public bool FTP_Data_Put()
        {
            bool retval = false;

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            // Same temp directory as FTP_Data_Get. The explicit backslash below relies on
            // GetDirectoryName having removed the trailing separator.
            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            // File.Copy without the overwrite flag throws if the destination already exists, so an
            // old copy is deleted first.
            if (System.IO.File.Exists(FtpPath + @"\" + Cloning_FileName))
            {
                System.IO.File.Delete(FtpPath + @"\" + Cloning_FileName);
            }

            
            // Throws if WriteFilePath is not set or the file is missing, and in that case no
            // upload is attempted.
            System.IO.File.Copy(this.WriteFilePath, FtpPath + @"\" + Cloning_FileName);

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // Uploads the temp copy, not WriteFilePath itself, under the remote name
                // pj_data.zip.
                returnVal = Cloning_Send_UploadFile(this.destIPAddress, FtpPath, Cloning_FileName);

                // FTPログ取得
                string s = string.Format("FTPUpload: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5 )
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                return retval;
            }

            retval = true;

            return retval;
        }

        ////FTP Get パスワードファイルを取得
        public bool FTP_Password_Get()
        {
            bool retval = false;

            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // Downloads cloning_temporary.zip into the temp directory under the same retry
                // rule: only -5 is retried, for at most five attempts.
                returnVal = Cloning_Send_DownloadFile(this.destIPAddress, FtpPath, Cloning_Password_FileName);

                // FTPログ取得
                string s = string.Format("FTP_Password_Get: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5)
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                return retval;
            }

            retval = true;

            return retval;
        }

        ////パスワードファイルをPjに送信する
        public bool FTP_Password_Put()
        {
            bool retval = false;

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // Uploads cloning_temporary.zip from the temp directory, so that file must already
                // be there, for example left by FTP_Password_Get.
                returnVal = Cloning_Send_UploadFile(this.destIPAddress, FtpPath, Cloning_Password_FileName);

                // FTPログ取得
                string s = string.Format("FTP_Password_Put: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5)
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                return retval;
            }

            retval = true;
            return retval;
        }


        ////FTP Get 認証完了ファイルを取得
        public bool FTP_AuthenticateFile_Get()
        {
            bool retval = false;

            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // The literal authenticated.txt is repeated in the Get, Put and Delete methods;
                // all three must agree for the same file to be handled.
                returnVal = Cloning_Send_DownloadFile(this.destIPAddress, FtpPath, "authenticated.txt");

                // FTPログ取得
                string s = string.Format("FTP_AuthenticateFile_Get: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5)
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                return retval;
            }

            retval = true;

            return retval;
        }

        ////認証完了ファイルをPjに送信する
        public bool FTP_AuthenticateFile_Put()
        {
            bool retval = false;

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // Uploads authenticated.txt from the temp directory, so the file must already
                // exist locally, for example after FTP_AuthenticateFile_Get.
                returnVal = Cloning_Send_UploadFile(this.destIPAddress, FtpPath, "authenticated.txt");

                // FTPログ取得
                string s = string.Format("FTP_AuthenticateFile_Put: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5)
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                return retval;
            }

            retval = true;

            return retval;
        }


        ////Delete 認証完了ファイルを削除
        public bool FTP_AuthenticateFile_Delete()
        {
            bool retval = false;

            string FtpPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            if (this.destIPAddress.Length == 0)
            {
                return retval;
            }

            // FTPを5回までリトライ(-5 の場合のみリトライ)
            int returnVal = -1;
            for (int i = 0; i < 5; i++)
            {
                // A delete needs only the address and the remote name, so no local path is passed;
                // -5 is retried as in the transfers above.
                returnVal = Cloning_Send_DeleteFile(this.destIPAddress, "authenticated.txt");

                // FTPログ取得
                string s = string.Format("FTP_AuthenticateFile_Delete: {0}", returnVal);

                if (returnVal == 0)
                {
                    // 成功
                    break;
                }

                if (returnVal != -5)
                {
                    // リトライしない
                    break;
                }

                // Wait 0.3秒
                System.Threading.Thread.Sleep(300);

            }

            // 失敗
            if (returnVal != 0)
            {
                // As in the other transfers, the method fails unless the last attempt returned 0.
                return retval;
            }

            retval = true;

            return retval;
        }

    }
}

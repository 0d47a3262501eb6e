/*
 * Reads the cloning data from a device: opens a command connection, runs the read sequence,
 * downloads the result as pj_data.zip into the user Caches folder and closes the connection. Each
 * step must succeed before the next; after a failure, the modes already switched on are switched
 * off again in reverse order.
 */
using CoreFoundation;
using Foundation;

namespace Cloning_Mac
{
    public class Read
    {
        // FTP ｸﾗｽ定義
        private FTP_Client FTP;
        // IP ｱﾄﾞﾚｽ入力 ﾃｷｽﾄﾎﾞｯｸｽ 変数
        private string IPAddr;

        public Read()
        {
        }
        /*'******************************************************************************
            *
            *     機　能 :   本体の読み込み初期化
            *
            *     備　考 :
            *
        *******************************************************************************/
        public bool Read_Load(string IPAddr)
        {
            bool ret = false;
            this.IPAddr = IPAddr;

            if (IPAddr.Length == 0) {
                return ret;
            }
            FTP = new FTP_Client(IPAddr);
            if (!FTP.FTP_init()) {
                return ret;
            }
            ret = Cloning_Read();
            FTP.End_Socket();
            return ret;
        }

        /// <summary>
        /// FTP must already have been created by Read_Load. The async steps are waited on with
        /// .Result, which blocks the calling thread through up to about 60 seconds of status
        /// polling plus the download.
        /// </summary>
        public bool Cloning_Read()
        {
            bool ret = false;

            if (!FTP.CTrans_On()) {
                return ret;
            }

            if (!FTP.FTP_On()) {
                FTP.CTrans_Off();
                return ret;
            }

            if (!FTP.Cloning_Data_Read()) {
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            if (!FTP.Cloning_Data_Read_StateAsync().Result) {
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            if (!FTP.FTP_Data_GetAsync().Result) {
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            if (!FTP.FTP_Off()) {
                FTP.CTrans_Off();
                return ret;
            }

            if (!FTP.CTrans_Off()) {
                return ret;
            }

            ret = true;
            return ret;
        }
    }
}

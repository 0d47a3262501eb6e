/*
 * Reads a projector's cloning data over FTP_Client. Read_Load opens a client for the address, runs
 * Cloning_Read and ends the socket. Cloning_Read turns on the transfer mode and the FTP mode,
 * sends the read command, checks its state and fetches the data, then turns both modes off again.
 * It returns true only if every step succeeds, including the two switch-offs.
 */
using System.Windows.Forms;
using System.Net.Sockets;

namespace Projector_Data_Cloning_Application {
    class Read {
        private FTP_Client FTP;
        private string IPAddr;

        public Read() {
        }

        //データロード処理
        public bool Read_Load( string IPAddr ) {
            bool ret = false;
            this.IPAddr = IPAddr;

            if( IPAddr.Length == 0 ) {
                return ret;
            }

            //FTPで接続する
            FTP = new FTP_Client(IPAddr);
            // If init fails, the method returns false without calling End_Socket.
            if( !FTP.FTP_init() ) {
                return ret;
            }

            ret = Cloning_Read();
            FTP.End_Socket();

            return ret;
        }

        //クローニング読み出しメソッド
        public bool Cloning_Read() {
            // FTP must already be set, so this runs through Read_Load. On a failing step it
            // switches off the modes already on, the FTP mode before the transfer mode.
            bool ret = false;

            //クローニング転送モードをONにする
            if( !FTP.CTrans_On() ) {
                return ret;
            }

            //FTPを読み出しモードONにする
            if( !FTP.FTP_On() ) {
                //失敗したらクローニング転送モードOFFにしてreturn
                FTP.CTrans_Off();
                return ret;
            }

            //DataRead命令を送信
            if( !FTP.Cloning_Data_Read() ) {
                //失敗したらFTP読み出しモードOFF, クローニング転送モードOFFにしてreturn
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            //DataReadステータスを確認
            if( !FTP.Cloning_Data_Read_State() ) {
                //失敗したらFTP読み出しモードOFF, クローニング転送モードOFFにしてreturn
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            //FTPから保存データを取る
            if( !FTP.FTP_Data_Get() ) {
                //失敗したらFTP読み出しモードOFF, クローニング転送モードOFFにしてreturn
                FTP.FTP_Off();
                FTP.CTrans_Off();
                return ret;
            }

            //FTP読み出しモードOFFに
            if( !FTP.FTP_Off() ) {
                //失敗したらクローニング転送モードOFFにしてreturn
                FTP.CTrans_Off();
                return ret;
            }

            //クローニング転送モードOFFに
            if( !FTP.CTrans_Off() ) {
                return ret;
            }

            ret = true;
            return ret;
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;


namespace Cloning_Mac
{
    /// <summary>
    /// Static helpers with no shared state; each call creates, uses and closes its own FTP request,
    /// so the retry loops that call them can simply call again.
    /// </summary>
    public class Cloning_Send
    {
        // FTPﾌｧｲﾙ削除
        public static int Cloning_Send_DeleteFile(string szIPaddress, string szFileName )
        {
            // Returns -1 when the address and name cannot form a URI, and -5 on any failure of the
            // request itself. Callers retry on -5, so every server-side failure is retried,
            // including a file that does not exist.
            Uri uri;
            FtpWebResponse response = null;

            // 接続URIを作成
            try {
                uri = new Uri("ftp://" + szIPaddress + "/" + szFileName);
            } catch (Exception) {
                uri = null;
                return (-1);
            }

            try {
                //FtpWebRequest作成
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
                request.Credentials = new NetworkCredential("root", "<ftp-password>");

                // 削除
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                // Binary and passive mode are set the same way for every transfer in this class;
                // in passive mode the client opens the data connection.
                request.UseBinary = true;
                request.UsePassive = true;

                //サーバーからの応答を受信するためのFtpWebResponseを取得
                response = (FtpWebResponse)request.GetResponse();

                //由来するストリームを閉じる
                response.Close();

                //破棄
                request = null;
                uri = null;
            }

            catch (Exception) {
                // response is non-null here only if GetResponse succeeded and the later Close
                // threw, so this close covers that one case.
                if (response != null) {
                    response.Close();
                }
                uri = null;
                return (-5);
            }
            return 0;
        }

        // FTPﾌｧｲﾙｱｯﾌﾟﾛｰﾄﾞ
        public static int Cloning_Send_UploadFile(string szIPaddress, string FilePath, string szFileName)
        {
            // Uploads the local file FilePath/szFileName under the same name at the server root;
            // the URI uses only szFileName, so the local folder never appears in the remote path.
            // Returns -1 for an invalid URI and -5 for any other failure, including a missing
            // local file, which the callers' loops will therefore retry.
            Uri uri;
            FtpWebRequest request;
            FtpWebResponse response = null;

            string filepath = FilePath + "/" + szFileName;
            int retCode = 0;

            // 接続URIを作成
            try {
                uri = new Uri("ftp://" + szIPaddress + "/" + szFileName);
            } catch (Exception) {
                uri = null;
                return (-1);
            }

            try {
                //FtpWebRequest作成
                request = (FtpWebRequest)WebRequest.Create(uri);
                request.Credentials = new NetworkCredential("root", "<ftp-password>");

                // 転送要求
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.UseBinary = true;
                request.UsePassive = true;

                // 要求ストリームの取得
                Stream stream = request.GetRequestStream();

                // ﾌｧｲﾙｵｰﾌﾟﾝ
                FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read);

                // The file is sent in 10000-byte chunks; a read of 0 bytes marks the end, and only
                // the bytes actually read are written, so a final chunk of 2345 bytes sends
                // exactly 2345.
                byte[] b = new byte[10000];
                while (true) {
                    // 読み込み
                    int size = fileStream.Read(b, 0, b.Length);
                    if (size == 0) break;
                    // 書き込み
                    stream.Write(b, 0, size);
                }

                //ﾌｧｲﾙｸﾛｰｽﾞ
                fileStream.Close();

                //要求ストリームのｸﾛｰｽﾞ
                stream.Close();

                //サーバーからの応答を受信するためのFtpWebResponseを取得
                response = (FtpWebResponse)request.GetResponse();

                //由来するストリームを閉じる
                response.Close();

                //破棄
                request = null;
                uri = null;
            } catch (Exception) {
                if (response != null) {
                    response.Close();
                }
                request = null;
                uri = null;
                return (-5);
            }
            // retCode is never changed from 0, so reaching this line means the upload succeeded.
            return retCode;
        }

        // FTPﾌｧｲﾙｻﾞｳﾝﾛｰﾄﾞ
        public static int Cloning_Send_DownloadFile(string szIPaddress, string FilePath, string szFileName)
        {
            // Downloads szFileName from the server root into FilePath/szFileName, creating or
            // truncating the local file. The request is sent before the local file is opened, so a
            // missing remote file fails before anything local is touched.
            Uri uri;
            FtpWebResponse response = null;
            int ret = 0;

            string filepath = FilePath + "/" + szFileName;
            // 接続URIを作成
            try {
                uri = new Uri("ftp://" + szIPaddress + "/" + szFileName);
            } catch (Exception) {
                uri = null;
                return (-1);
            }

            try {
                //FtpWebRequest作成
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
                request.Credentials = new NetworkCredential("root", "<ftp-password>");

                // 転送要求
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UseBinary = true;
                request.UsePassive = true;

                //サーバーからの応答を受信するためのFtpWebResponseを取得
                response = (FtpWebResponse)request.GetResponse();

                //受信データが格納されているストリームを取得
                Stream stream = response.GetResponseStream();

                // ﾌｧｲﾙｵｰﾌﾟﾝ
                FileStream fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write);

                //受信したデータが格納されたストリームから読み取る
                // ﾊﾞｲﾄ配列の作成
                byte[] b = new byte[10000];
                // Same chunked copy as the upload, in the other direction: from the response
                // stream into the local file.
                while (true) {
                    // 読み込み
                    int size = stream.Read(b, 0, b.Length);
                    if (size == 0) break;
                    fileStream.Write(b, 0, size);
                }

                //受信したﾌｧｲﾙの保存ｸﾛｰｽﾞ
                fileStream.Close();

                //受信したストリームを閉じる
                stream.Close();

                response.Close();

                uri = null;

                return ret;
            } catch (Exception e) {
                if (response != null) {
                    response.Close();
                }
                uri = null;

                // Only a failure to connect counts as retryable (-5). Every other failure,
                // including a missing remote file, returns -1, so callers stop retrying.
                if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ConnectFailure) {
                    return (-5);
                } else  {
                    ret = -1;
                    return ret;
                }
            }
        }

        // FTPサーバディレクトリ情報取得
        public static int Cloning_Get_FileDirectory(string szIPaddress, string FindFile )
        {
            // 要求URIを作成
            // 要求URIで通信プロトコルを選択(FTP)
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + szIPaddress));
            //FtpWebRequest作成
            request.Credentials = new NetworkCredential("root", "<ftp-password>");

            // 転送要求
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            // Lists the server root (the URI has no path) in detailed form and searches the whole
            // listing for FindFile. Returns 0 if found, 1 if not, and -1 if the request or the
            // read fails; the Uri and request are built outside the try, so an address that cannot
            // form a URI throws to the caller instead.
            request.UsePassive = true;

            FtpWebResponse response = null;

            //ディレクトリ情報取得(1度だけ)
            try {
                // レスポンスの取得
                response = (FtpWebResponse)request.GetResponse();
                //受信データが格納されているストリームを取得
                StreamReader streamReader = new StreamReader(response.GetResponseStream());
                // The listing is read as one string, so the search below covers all entries at
                // once rather than one line at a time.
                string directories = streamReader.ReadToEnd();
                bool found = FileSearch(FindFile, directories);

                streamReader.Close();

                response.Close();

                if (found == true) {
                    return (0);
                } else {
                    return (1);
                }
            } catch (Exception) {
                if (response != null) {
                    response.Close();
                }
                return (-1);
            }

        }

        /// <summary>
        /// File is used as a regular expression pattern, not a literal name, and may match anywhere
        /// in Target; for "authenticated.txt" the dot matches any character, and a longer name
        /// containing the text also matches.
        /// </summary>
        private static bool FileSearch(string File, string Target)
        {
            if (Regex.IsMatch(Target, File)) {
                return true;
            } else {
                return false;
            }
        }
    }
}

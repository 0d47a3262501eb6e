/*
 * Builds, packs, unpacks and reads the password file exchanged with a projector. Writing goes
 * through CreatePasswordFile, which writes a serialization-style XML file to the user caches
 * directory. ZipFileFileCreation then moves that file into a Cloning_Application subfolder and
 * zips the subfolder with a password. Reading goes the other way: GetPasswordInfo extracts the zip
 * into the caches directory and parses the password, error count and hint back into the xml_*
 * properties. Each string is stored as its UTF-8 bytes, one decimal item element per byte,
 * preceded by a count.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Xml.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Foundation;
using Model_Identification;

namespace Cloning_Mac
{
	public class Password
	{
		/// <summary>
		/// Both names are fixed, so each write replaces the previous zip and XML in the caches
		/// directory.
		/// </summary>
		private const string Cloning_FileNameZip = "cloning_temporary.zip";
		private const string Cloning_FileName = "cloning_temporary.xml";
		
		public string xml_Pass {
			get;
			set;
		}
		
		public string xml_ErrCnt {
			get;
			set;
		}
		
		public string xml_Pass_Count {
			get;
			set;
		}
		
		public string xml_Hint {
			get;
			set;
		}
		
		public string xml_Hint_Count {
			get;
			set;
		}
		
		/// <summary>
		/// Set in the constructor to the first user caches directory that NSSearchPath returns,
		/// with the tilde expanded.
		/// </summary>
		String CachesPath = "";
		
		public Password()
		{
			NSSearchPathDirectory dc = NSSearchPathDirectory.CachesDirectory;
			NSSearchPathDomain dm = NSSearchPathDomain.User;
			string[] paths = NSSearchPath.GetDirectories(dc,dm,true);
			CachesPath = paths[0]; ////#cachess Path
		}
		
		/// <summary>
		/// Returns false on any exception, for example a missing or unreadable file. Properties
		/// filled before the failure keep their new values.
		/// </summary>
		public bool GetPasswordInfo()
		{
			bool ret=false;
			String zipfilename = CachesPath + "/" + Cloning_FileNameZip;
			
			ZipFileExpansion();
			
			String xmlfilename = CachesPath + "/" + Cloning_FileName;
			
			try {
				XDocument xdoc = XDocument.Load(xmlfilename);
				XElement xroot = xdoc.Root; // <ClPswdObject_>
				// Each child of the root must carry Pass, ErrorCnt and Hint elements. As written
				// by CreatePasswordFile, the root has one such child, ClPswdObject_.
				foreach(XElement xelem in xroot.Elements()) {
					
					//Pass
					var a = from x in xelem.Element("Pass").Elements("count")
						select x.Value;
					xml_Pass_Count = String.Join("",a);
					if(String.Join("",a)!="0")
					{
						var item = from x in xelem.Element("Pass").Elements("item")
							select x.Value;
						int i=0;
						// Holds at most 128 bytes. A longer item list throws, and GetPasswordInfo
						// then returns false.
						byte[] buf = new byte[128];
						foreach(string x in item)
						{
							buf[i] = (byte)Convert.ToInt32(x);
							i++;
						}
						xml_Pass = Encoding.UTF8.GetString(buf, 0, i);
					}
					else
					{
						xml_Pass = "";
					}
					
					//ErrorCnt
					var b = from x in xelem.Elements("ErrorCnt")
						select x.Value;
					xml_ErrCnt = String.Join(",",b);
					
					//Hint
					var c = from x in xelem.Element("Hint").Elements("count")
						select x.Value;
					xml_Hint_Count = String.Join("",c);
					if(String.Join("",c)!="0")
					{
						var item = from x in xelem.Element("Hint").Elements("item")
							select x.Value;
						int i=0;
						byte[] buf = new byte[128];
						foreach(string x in item)
						{
							buf[i] = (byte)Convert.ToInt32(x);
							i++;
						}
						xml_Hint = Encoding.UTF8.GetString(buf, 0, i);
					}
					else
					{
						// A zero hint count yields the text "None", whereas a zero password count
						// yields an empty string.
						xml_Hint = "None";
					}
				}
				ret = true;
			} catch(Exception) {
			}
			return ret;
		}
		
		private void ZipFileExpansion()
		{
			//fast解凍
			String password =  "YOUR_ARCHIVE_PASSWORD";
			String zipfilename = CachesPath + "/" + Cloning_FileNameZip;
			String targetDir = CachesPath; //解凍先
			String filter = ""; //対象を全て
			
			// Extraction errors are ignored; GetPasswordInfo then loads whatever XML file is
			// already in the caches directory, or fails.
			try {
				FastZip fz = new FastZip();
				
				fz.Password = password;
				fz.ExtractZip(zipfilename,targetDir,filter);
			} catch(Exception) {
			}
		}
		
		/// <summary>
		/// Call this only after CreatePasswordFile succeeds. File.Move sits outside the try block
		/// and throws if the fresh XML file is missing.
		/// </summary>
		public void ZipFileFileCreation()
		{
			String filetozip = CachesPath + "/" + Cloning_FileNameZip;
			String targetDir = CachesPath + "/Cloning_Application";
			String readfilename = CachesPath + "/" + Cloning_FileName;
			String password = "YOUR_ARCHIVE_PASSWORD";
			
			Boolean recurse = false; //includeSubDir
			
			//Cloning_Application作る
			if(!File.Exists(CachesPath + "/Cloning_Application")){
				Directory.CreateDirectory(CachesPath + "/Cloning_Application");
			}
			
			//旧Cloning_temporary.xml - Cloning_Application/Cloning_temporary.xml 削除
			if(File.Exists(CachesPath + "/Cloning_Application/cloning_temporary.xml")){
				File.Delete(CachesPath + "/Cloning_Application/cloning_temporary.xml");
			}
			
			//新Cloning_temporary.xml - Cloning_Application/Cloning_temporary.xml 移動
			File.Move(CachesPath + "/cloning_temporary.xml", CachesPath + "/Cloning_Application/cloning_temporary.xml");
			
			//旧Cloning_temporary.zip 削除
			File.Delete(filetozip);
			
			//fast圧縮
			try {
				FastZip fz = new FastZip();
				fz.Password = password;
				// With recurse false and no filters, only files directly inside
				// Cloning_Application go into the archive.
				fz.CreateZip(filetozip,targetDir,recurse,null,null);
			} catch(Exception) {
			}
		}
		
		/// <summary>
		/// Rewrites the XML file from scratch line by line with CRLF endings, and returns false if
		/// any write throws.
		/// </summary>
		public bool CreatePasswordFile(string password, string hint)
		{
			bool result = false;
			
			try {
				// ファイルを新規作成して書き込み、ファイルを閉じる
				String filename = CachesPath + "/" + Cloning_FileName;
				
				//ヘッダ
				System.IO.File.WriteAllText(filename, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n");
				
				//DOCTYPE
				System.IO.File.AppendAllText(filename, "<!DOCTYPE boost_serialization>\r\n");
				
				//signature
				System.IO.File.AppendAllText(filename, "<boost_serialization signature=\"serialization::archive\" version=\"14\">\r\n");
				
				//ClPswdObject_
				System.IO.File.AppendAllText(filename, "<ClPswdObject_ class_id=\"0\" tracking_level=\"0\" version=\"0\">\r\n");
				
				//Password
				byte[] cp = System.Text.Encoding.UTF8.GetBytes(password ?? "");
				// Counts the bytes before the first zero byte. For example, "ab" gives bytes 97
				// and 98, so the count is 2 and two items are written.
				int count=0;
				foreach(byte i in cp)
				{
					if(i==0x00){break;}
					count++;
				}
				System.IO.File.AppendAllText(filename, "<Pass>\r\n");
				System.IO.File.AppendAllText(filename, "<count>"+count.ToString()+"</count>\r\n");
				System.IO.File.AppendAllText(filename, "<item_version>0</item_version>\r\n");
				// Writes items until l reaches count, so the number of items matches the count
				// written above.
				int l=0;
				foreach(byte i in cp)
				{
					System.IO.File.AppendAllText(filename, "<item>"+i.ToString()+"</item>\r\n");
					l++;
					if(l>=count){break;}
				}
				System.IO.File.AppendAllText(filename, "</Pass>\r\n");
				
				//ErrorCnt
				System.IO.File.AppendAllText(filename, "<ErrorCnt>"+xml_ErrCnt+"</ErrorCnt>\r\n");
				
				//Hint
				byte[] ct = System.Text.Encoding.UTF8.GetBytes(hint ?? "");
				// l is reset to 0 so the hint items are counted separately from the password
				// items.
				count=0;
				l=0;
				foreach(byte i in ct)
				{
					if(i==0x00){break;}
					count++;
				}
				System.IO.File.AppendAllText(filename, "<Hint>\r\n");
				System.IO.File.AppendAllText(filename, "<count>"+count.ToString()+"</count>\r\n");
				System.IO.File.AppendAllText(filename, "<item_version>0</item_version>\r\n");
				foreach(byte i in ct)
				{
					System.IO.File.AppendAllText(filename, "<item>"+i.ToString()+"</item>\r\n");
					l++;
					if(l>=count){break;}
				}
				System.IO.File.AppendAllText(filename, "</Hint>\r\n");
				
				//ClPswdObject_終了
				System.IO.File.AppendAllText(filename, "</ClPswdObject_>\r\n");
				
				//signature終了
				System.IO.File.AppendAllText(filename, "</boost_serialization>\r\n");
				
				result = true;
			}
			catch {
				result = false;
			}
			return result;
		}
	}
}

using System;
using System.Reflection;
using AppKit;
using Foundation;

namespace Cloning_Mac
{
	[Register("VersionInfomation")]
	public partial class VersionInfomation : NSViewController
	{
		public VersionInfomation(IntPtr handle) : base(handle)
		{
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			//アプリ名
			NSObject appName = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName");
			//Version
			NSObject version = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString");

			//copylight
			try
			{
				// AssemblyInfo.csから情報を得る。
				var assembly = Assembly.GetEntryAssembly();

				// Info.plistから情報を得る。
				string plistPath = NSBundle.MainBundle.PathForResource("Info", "plist");
				string copyright = (plistPath != null ? NSBundle.MainBundle.ObjectForInfoDictionary("NSHumanReadableCopyright")?.ToString() : null) ?? "Copyright © 2018-2020 Norverix, Ltd. All rights reserved.";


				//アプリケーション名：バージョン
				AppName.StringValue = appName + " : Version " + version;
				Copyright.StringValue = copyright;
			}
			catch (Exception)
			{
			}
		}

		partial void btnOK(Foundation.NSObject sender)
		{
			// Closes the application's current modal window rather than dismissing this controller
			// directly.
			AppKit.NSApplication.SharedApplication.ModalWindow.Close();
		}
	}
}

/*
 * Wires the menu bar of a macOS app to a ViewController and guards when the app may quit. Each
 * menu action runs on the main thread and forwards to Controller only when it is set. Discovery
 * and reset actions turn menus off with EnableButtons while they run. Exit reads static state on
 * ViewController before it asks to terminate. DidFinishLaunching unhides two items when
 * MainClass.CFlag is set. ScrollView adds a list of check-box buttons to NSScrollView.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Resources;
using Foundation;
using AppKit;

namespace Cloning_Mac
{
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		[Outlet]
		NSMenuItem Bow { get; set; }

		[Outlet]
		NSMenuItem MenuApplication { get; set; }

		[Outlet]
		NSMenuItem MenuDiscoveryReset { get; set; }

		[Outlet]
		NSMenuItem MenuFile { get; set; }

		[Outlet]
		NSMenuItem MenuHelp { get; set; }

		[Outlet]
		NSMenuItem MenuManualDiscovery { get; set; }

		[Outlet]
		NSMenuItem MenuOption { get; set; }

		[Outlet]
		NSMenuItem MenuPasswordReset { get; set; }

		[Outlet]
		NSMenuItem MenuQuit { get; set; }

		[Outlet]
		NSMenuItem MenuReadFolder { get; set; }

		[Outlet]
		NSMenuItem MenuSelect { get; set; }

		[Outlet]
		NSMenuItem MenuWriteFile { get; set; }

		/// <summary>
		/// Nothing in this class assigns Controller, so every action tests it for null first and
		/// otherwise does nothing.
		/// </summary>
		public ViewController Controller { get; set; }

		public AppDelegate()
		{
		}

		public override void DidFinishLaunching(NSNotification notification)
		{
			// This only unhides Bow and MenuPasswordReset; when CFlag is false they keep the
			// visibility they were loaded with.
			if (MainClass.CFlag)
			{
				Bow.Hidden = false;
				MenuPasswordReset.Hidden = false;
			}
		}

		/// <summary>
		/// Returning true ends the app when its last window closes, without going through the
		/// checks in Exit.
		/// </summary>
		public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
		{
			return true;
		}

		public override void WillTerminate(NSNotification notification)
		{

		}

		/// <summary>
		/// Each outlet is disposed and then nulled, so a second call skips it.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (Bow != null)
			{
				Bow.Dispose();
				Bow = null;
			}
			if (MenuApplication != null)
			{
				MenuApplication.Dispose();
				MenuApplication = null;
			}
			if (MenuDiscoveryReset != null)
			{
				MenuDiscoveryReset.Dispose();
				MenuDiscoveryReset = null;
			}
			if (MenuFile != null)
			{
				MenuFile.Dispose();
				MenuFile = null;
			}
			if (MenuHelp != null)
			{
				MenuHelp.Dispose();
				MenuHelp = null;
			}
			if (MenuManualDiscovery != null)
			{
				MenuManualDiscovery.Dispose();
				MenuManualDiscovery = null;
			}
			if (MenuOption != null)
			{
				MenuOption.Dispose();
				MenuOption = null;
			}
			if (MenuPasswordReset != null)
			{
				MenuPasswordReset.Dispose();
				MenuPasswordReset = null;
			}
			if (MenuQuit != null)
			{
				MenuQuit.Dispose();
				MenuQuit = null;
			}
			if (MenuReadFolder != null)
			{
				MenuReadFolder.Dispose();
				MenuReadFolder = null;
			}
			if (MenuSelect != null)
			{
				MenuSelect.Dispose();
				MenuSelect = null;
			}
			if (MenuWriteFile != null)
			{
				MenuWriteFile.Dispose();
				MenuWriteFile = null;
			}
		}

		[Action("CancelAll:")]
		void CancelAll(NSObject sender)
		{
			// Like every action here, the work runs on the main thread through InvokeOnMainThread.
			InvokeOnMainThread(() =>
			{
				if (Controller != null)
				{
					Controller.CancelAll();
				}
			});
		}

		[Action("DiscoveryReset:")]
		void DiscoveryReset(NSObject sender)
		{
			InvokeOnMainThread(() =>
			{
				// The menus are switched off before the reset. With a controller, nothing here
				// switches them back on after ResetNetwork returns; only the null branch does
				// that.
				EnableButtons(false);
				if (Controller != null)
				{
					Controller.ResetNetwork();
				}
				else
				{
					EnableButtons(true);
				}
			});
		}

		[Action("Exit:")]
		void Exit(NSObject sender)
		{
			// Quitting is refused while a read/write or status check is running, or while
			// listAuthenticated holds any entry.
			if ((ViewController.ReadWriteState == true) || (ViewController.StatusCheckState == true))
			{
				MainWindowDelegate.ShowModal("Can't close the application.", "You can't terminate the during processing.");
				return;
			}
			if (ViewController.listAuthenticated.Count > 0)
			{
				MainWindowDelegate.ShowModal("", "There is a projector in the Unlock state.\nThe application will not terminate unless the unlock state is canceled.\n");
				return;
			}
			if (MainWindowDelegate.Question("Projector Data Cloning Application", "Are you sure you want to exit the application?")) 
			{
                // The flags are static and can change while the question is shown, so they are
                // checked again before terminating.
                if ((ViewController.ReadWriteState == true) || (ViewController.StatusCheckState == true))
                {
                    MainWindowDelegate.ShowModal("Can't close the application.", "You can't terminate the during processing.");
                    return;
                }
                NSApplication.SharedApplication.Terminate(this.Self);
			}
		}

		[Action("ManualDiscoveryClick:")]
		void ManualDiscoveryClick(NSObject sender)
		{
			InvokeOnMainThread(async () =>
			{
				EnableButtons(false);
				// ReadWriteState stays true until the awaited discovery finishes, so Exit refuses
				// to quit meanwhile. The menus are turned back on only after the await.
				ViewController.ReadWriteState = true;
				if (Controller != null)
				{
					await Controller.ManualDiscoveryAsync();
				}
				ViewController.ReadWriteState = false;
				EnableButtons(true);
			});
		}

		[Action("ReadDataFolder:")]
		void ReadDataFolder(NSObject sender)
		{
			// The catch discards any exception that reaches this call.
			try
			{
				InvokeOnMainThread(() =>
				{
					if (Controller != null)
					{
						Controller.ReadDataFolder();
					}
				});
			}
			catch (Exception)
			{

			}
		}

		[Action("ResetPasswordClick:")]
		void ResetPasswordClick(NSObject sender)
		{
			// Unlike the discovery actions, this leaves the menus and ReadWriteState unchanged
			// while ResetPassword runs.
			InvokeOnMainThread(async () =>
			{
				if (Controller != null)
				{
					await Controller.ResetPassword();
				}
			});
		}

		[Action("SelectAll:")]
		void SelectAll(NSObject sender)
		{
			InvokeOnMainThread(() =>
			{
				if (Controller != null)
				{
					Controller.SelectAll();
				}
			});
		}

		[Action("TargetModelSelect:")]
		void TargetModelSelect(NSObject sender)
		{
			InvokeOnMainThread(() =>
			{
				if (Controller != null)
				{
					Controller.TargetModelSelect();
				}
			});
		}

		[Action("WriteDataFile:")]
		void WriteDataFile(NSObject sender)
		{
			try
			{
				InvokeOnMainThread(() =>
				{
					if (Controller != null)
					{
						Controller.WriteDataFile();
					}
				});
			}
			catch (Exception)
			{

			}
		}
		/// <summary>
		/// Sets nine menu items. Bow, MenuManualDiscovery and MenuPasswordReset are left as they
		/// are.
		/// </summary>
		public void EnableButtons(bool flag)
		{
			MenuApplication.Enabled = flag;
			MenuQuit.Enabled = flag;
			MenuFile.Enabled = flag;
			MenuReadFolder.Enabled = flag;
			MenuWriteFile.Enabled = flag;
			MenuOption.Enabled = flag;
			MenuDiscoveryReset.Enabled = flag;
			MenuSelect.Enabled = flag;
			MenuHelp.Enabled = flag;
		}
	}

	[Register("ScrollView")]
	public class ScrollView : NSScrollView
	{
		/// <summary>
		/// Starts empty, and nothing in this class adds to it.
		/// </summary>
		public List<NSButton> CheckBox { get; set; } = new List<NSButton>();

		#region Constructors

		/// <summary>
		/// The handle constructor lets the runtime wrap an existing native view, such as one loaded
		/// from an interface file.
		/// </summary>
		public ScrollView(IntPtr handle) : base(handle)
		{
		}

		public ScrollView()
		{
		}

		#endregion

		public ScrollView GetScrollView()
		{
			return this;
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}

// Text-mode stand-in for Xamarin.Mac's AppKit, which only exists on macOS. It lets the Cloning_Mac
// program run here, headless, from a terminal. NSApplication.Main does the host's part: it loads
// the storyboard that Info.plist names, creates the initial window controller, its window and view
// controller from their customClass, a stand-in control for each element an outlet points to, joins
// actions and segues, calls the lifecycle overrides, then runs a main loop for InvokeOnMainThread
// work and for the commands read from standard input (Host.Help lists them). What the program puts
// on screen is printed: alerts, text set into named labels and fields, and the table when reloaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        public NSView() { }
        public NSView(CGRect frame) { }
        public NSView(IntPtr handle) : base(handle) { }
        /// <summary>The outlet name or title the storyboard gives this control; named controls print what is set into them.</summary>
        public string Name { get; set; }
        public bool Hidden { get; set; }
        public string Identifier { get; set; }
        public NSViewResizingMask AutoresizingMask { get; set; }
        public NSView[] Subviews => subviews.ToArray();
        public void AddSubview(NSView view) { if (!subviews.Contains(view)) subviews.Add(view); }
        public NSObject Animator => this;
        public bool BecomeFirstResponder() => true;
        public bool ResignFirstResponder() => true;
    }

    public class NSControl : NSView
    {
        string text = "";
        public NSControl() { }
        public NSControl(CGRect frame) : base(frame) { }
        public NSControl(IntPtr handle) : base(handle) { }
        public event EventHandler Activated;
        public bool Enabled { get; set; } = true;
        public nint Tag { get; set; }
        public NSColor TextColor { get; set; }

        public string StringValue
        {
            get => text;
            set
            {
                text = value ?? "";
                if (Name != null) Host.Print("  " + Name + ": " + text);
            }
        }

        public nint NIntValue
        {
            get { int.TryParse(text, out int v); return v; }
            set => StringValue = value.ToString();
        }

        /// <summary>What a click does: the control's event, then the action and segue the storyboard joined to it.</summary>
        internal Action Clicked;
        public void PerformClick(NSObject sender)
        {
            Activated?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke();
        }
    }

    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(CGRect frame) : base(frame) { }
        public NSButton(IntPtr handle) : base(handle) { }
        public string Title { get; set; } = "";
        public NSCellStateValue State { get; set; }
        public NSColor BezelColor { get; set; }
        public void SetButtonType(NSButtonType type) { }
    }

    public class NSTextField : NSControl
    {
        public NSTextField() { }
        public NSTextField(CGRect frame) : base(frame) { }
        public NSTextField(IntPtr handle) : base(handle) { }
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; }
        public bool Bordered { get; set; }
        public NSColor BackgroundColor { get; set; }
        public nint MaximumNumberOfLines { get; set; }
        public event EventHandler Changed;
        public event EventHandler EditingEnded;
        /// <summary>What typing does: the text changes, then editing ends.</summary>
        internal void Type(string text)
        {
            StringValue = text;
            Changed?.Invoke(this, EventArgs.Empty);
            EditingEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSProgressIndicator : NSView
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double DoubleValue { get; set; }
        public void StartAnimation(NSObject sender) { }
        public void StopAnimation(NSObject sender) { }
    }

    public class NSLevelIndicator : NSControl
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double DoubleValue { get; set; }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView() { }
        public NSScrollView(IntPtr handle) : base(handle) { }
    }

    public class NSTableCellView : NSView
    {
        public NSTextField TextField { get; set; }
    }

    public class NSTableColumn : NSObject
    {
        public string Title { get; set; } = "";
        public string Identifier { get; set; } = "";
        /// <summary>The sort key the storyboard's sortDescriptor gives this column.</summary>
        public string SortKey { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors) { }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
    }

    /// <summary>A table: its views are made by the delegate per row and column and kept for reuse, as AppKit does.</summary>
    public class NSTableView : NSControl
    {
        readonly Dictionary<string, NSView> views = new Dictionary<string, NSView>();
        int currentRow;
        public NSTableView() { }
        public NSTableView(IntPtr handle) : base(handle) { }
        public List<NSTableColumn> Columns { get; } = new List<NSTableColumn>();
        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];

        public NSView MakeView(string identifier, NSObject owner) =>
            views.TryGetValue(identifier + "/" + currentRow, out var v) ? v : null;

        internal NSView ViewAt(NSTableColumn column, int row)
        {
            currentRow = row;
            NSView view = Delegate?.GetViewForItem(this, column, row);
            if (view != null) views[column.Title + "/" + row] = view;
            return view;
        }

        internal int RowCount => DataSource == null ? 0 : (int)DataSource.GetRowCount(this);

        /// <summary>A row's cells as text; a row drawn in light grey (offline) gets a last cell "(grey)".</summary>
        internal string[] Row(int row)
        {
            var views = Columns.Select(c => ViewAt(c, row)).ToList();
            var cells = views.Select(v =>
            {
                var box = v?.Subviews.OfType<NSButton>().FirstOrDefault();
                if (box != null) return box.State == NSCellStateValue.On ? "[x]" : "[ ]";
                return (v as NSTableCellView)?.TextField?.StringValue ?? "";
            });
            bool grey = views.Any(v => (v as NSTableCellView)?.TextField?.TextColor == NSColor.LightGray);
            return cells.Concat(new[] { grey ? "(grey)" : "" }).ToArray();
        }

        public void ReloadData() => Host.PrintTable(this);

        /// <summary>A click on a column header: the column's sort key, ascending first, then reversed.</summary>
        internal void ClickHeader(NSTableColumn column)
        {
            var old = SortDescriptors;
            bool ascending = !(old.Length > 0 && old[0].Key == column.SortKey && old[0].Ascending);
            SortDescriptors = new[] { new NSSortDescriptor(column.SortKey, ascending) };
            DataSource?.SortDescriptorsChanged(this, old);
        }
    }

    public class NSMenuItem : NSObject
    {
        public string Title { get; set; } = "";
        public bool Hidden { get; set; }
        public bool Enabled { get; set; } = true;
        internal Action Clicked;
        /// <summary>The item whose submenu holds this one, and whether that menu enables its items by itself
        /// (autoenablesItems, on unless the storyboard says NO), so that Enabled has no effect.</summary>
        internal NSMenuItem ParentItem;
        internal bool AutoEnabled;
        /// <summary>Whether it can be chosen: it and every item above it are enabled.</summary>
        internal bool Usable => (AutoEnabled || Enabled) && (ParentItem == null || ParentItem.Usable);
    }

    public class NSColor : NSObject
    {
        readonly string name;
        NSColor(string name) { this.name = name; }
        public static NSColor Black { get; } = new NSColor("black");
        public static NSColor Red { get; } = new NSColor("red");
        public static NSColor Blue { get; } = new NSColor("blue");
        public static NSColor LightGray { get; } = new NSColor("light gray");
        public static NSColor Clear { get; } = new NSColor("clear");
        public static NSColor White { get; } = new NSColor("white");
        public static NSColor WindowBackground { get; } = new NSColor("window background");
        public override string ToString() => name;
    }

    public class NSImage : NSObject
    {
        public static NSImage ImageNamed(string name) => new NSImage();
    }

    public enum NSAlertStyle { Warning, Informational, Critical }
    public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }
    public enum NSButtonType { MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4 }
    [Flags] public enum NSViewResizingMask { NotSizable = 0, WidthSizable = 2, HeightSizable = 16 }
    public enum NSModalResponse { Cancel = 0, OK = 1 }

    /// <summary>An alert: printed with its numbered buttons; the next input line chooses one (empty: the first).</summary>
    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSAlertStyle AlertStyle { get; set; }
        public NSImage Icon { get; set; }
        public NSButton AddButton(string title) { buttons.Add(title); return new NSButton { Title = title }; }

        public nint RunModal()
        {
            Host.Print("=== Alert: " + MessageText.Trim());
            if (InformativeText.Trim().Length > 0) Host.Print("    " + InformativeText.Trim().Replace("\n", "\n    "));
            Host.Print("    " + string.Join("  ", buttons.Select((b, i) => (i + 1) + ") " + b)) + "   (number, empty: 1)");
            string line = Host.ReadLine();
            int.TryParse(line, out int n);
            return 1000 + (n >= 1 && n <= buttons.Count ? n - 1 : 0);
        }

        public nint RunSheetModal(NSWindow window) => RunModal();
    }

    /// <summary>An open panel: the next input line is the chosen path (empty: Cancel).</summary>
    public class NSOpenPanel : NSObject
    {
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public string Message { get; set; }
        public string[] AllowedFileTypes { get; set; }
        public string Filename => Url?.Path;
        public NSUrl Url { get; private set; }
        public NSUrl[] Urls => Url == null ? new NSUrl[0] : new[] { Url };

        public nint RunModal()
        {
            Host.Print("=== Open panel: " + Message + " (" + (CanChooseDirectories ? "a folder" : "a file") + ", from " + DirectoryUrl?.Path + "): type a path, empty to cancel");
            string line = Host.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) return (int)NSModalResponse.Cancel;
            // As when the user selects the file or folder in its folder's listing: the panel's
            // directory is that folder.
            Url = new NSUrl(line.Trim());
            DirectoryUrl = new NSUrl(System.IO.Path.GetDirectoryName(Url.Path));
            return (int)NSModalResponse.OK;
        }
    }

    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
    }

    public class NSWindow : NSResponder
    {
        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindowDelegate Delegate { get; set; }
        public virtual void MakeKeyWindow() { }
        internal NSViewController Content;
        /// <summary>Closes the window: a presented controller is dismissed; the main window ends the program.</summary>
        public void Close() => Host.CloseWindow(this);
        /// <summary>The close box: asks the window's delegate first.</summary>
        public void PerformClose(NSObject sender)
        {
            if (Delegate == null || Delegate.WindowShouldClose(this)) Close();
        }
    }

    public class NSWindowController : NSResponder
    {
        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindow Window { get; internal set; }
        public NSViewController ContentViewController { get; internal set; }
    }

    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue(string identifier, NSObject source, NSObject destination)
        {
            Identifier = identifier; SourceController = source; DestinationController = destination;
        }
        public string Identifier { get; }
        public NSObject SourceController { get; }
        public NSObject DestinationController { get; }
    }

    public class NSViewController : NSResponder
    {
        public NSViewController() { }
        public NSViewController(IntPtr handle) : base(handle) { }
        public NSView View { get; internal set; } = new NSView();
        public virtual NSObject RepresentedObject { get; set; }
        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }
        public virtual void PerformSegue(string identifier, NSObject sender) => Host.PerformSegue(this, identifier, sender);
        public virtual void DismissViewController(NSViewController viewController) => Host.Dismiss(viewController);
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual void WillTerminate(NSNotification notification) { }
    }

    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();
        public NSApplicationDelegate Delegate { get; set; }
        /// <summary>The window of the controller presented last as a modal window or sheet.</summary>
        public NSWindow ModalWindow => Host.TopWindow;

        public static void Init() { }
        public static void Main(string[] args) => Host.Run();

        public void Terminate(NSObject sender)
        {
            Delegate?.WillTerminate(new NSNotification());
            Host.Print("=== Terminated");
            Environment.Exit(0);
        }

        internal static void RunOnMain(Action action) => Host.RunOnMain(action);
    }

    public class NSTabViewItem : NSObject { }
}

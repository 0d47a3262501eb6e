// Text-mode stand-in for the macOS host of Xamarin.Mac (see AppKit.cs): loads the storyboard,
// makes the program's controllers and the stand-in controls, runs the main loop and reads commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    static class Host
    {
        const string Help = "commands: click NAME (a control, menu item or action) | type NAME TEXT | check ROW | sort COLUMN | table | screen | close | quit";
        static readonly BlockingCollection<object> queue = new BlockingCollection<object>();
        static readonly object printLock = new object();
        static readonly object Eof = new object();
        static Thread mainThread;
        static Dictionary<string, XElement> byId;
        static readonly Dictionary<string, object> objects = new Dictionary<string, object>();
        static readonly List<NSWindow> windows = new List<NSWindow>();   // [0] the main window, then presented ones
        static readonly Dictionary<NSViewController, XElement> scenes = new Dictionary<NSViewController, XElement>();
        static NSTableView shownTable;
        static readonly Dictionary<NSObject, string[]> selectors = new Dictionary<NSObject, string[]>();   // the actions each control or menu item sends

        public static void Print(string line) { lock (printLock) { Console.WriteLine(line); Console.Out.Flush(); } }

        public static void Post(Action action) => queue.Add(action);

        public static void RunOnMain(Action action)
        {
            if (Thread.CurrentThread == mainThread) { action(); return; }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new TargetInvocationException(error);
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => RunOnMain(() => d(state));
        }

        /// <summary>Runs queued work until an input line arrives, and returns it (null at the end of input).</summary>
        public static string ReadLine()
        {
            while (true)
            {
                object item = queue.Take();
                if (item == Eof) { queue.Add(Eof); return null; }
                if (item is string line) return line;
                Execute((Action)item);
            }
        }

        static void Execute(Action action)
        {
            try { action(); }
            catch (Exception e) { Print("=== Exception: " + e); }
        }

        public static void Run()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            // Reads the storyboard as XML from beside the program, by the name Info.plist gives; a
            // real app loads the compiled storyboard from its bundle's resources.
            string storyboard = NSBundle.MainBundle.ObjectForInfoDictionary("NSMainStoryboardFile").ToString();
            var doc = XDocument.Load(Path.Combine(NSBundle.MainBundle.BundlePath, storyboard + ".storyboard"));
            byId = doc.Descendants().Where(e => e.Attribute("id") != null).GroupBy(e => (string)e.Attribute("id")).ToDictionary(g => g.Key, g => g.First());

            var app = doc.Descendants("application").First();
            foreach (var custom in app.Parent.Elements("customObject"))
                objects[(string)custom.Attribute("id")] = Create(custom);
            NSApplication.SharedApplication.Delegate = objects.Values.OfType<NSApplicationDelegate>().FirstOrDefault();
            foreach (var item in app.Descendants("menuItem"))
                objects[(string)item.Attribute("id")] = new NSMenuItem
                {
                    Title = (string)item.Attribute("title") ?? "", Hidden = (string)item.Attribute("hidden") == "YES",
                    AutoEnabled = (string)item.Parent.Parent.Attribute("autoenablesItems") != "NO",
                    ParentItem = item.Ancestors("menuItem").Select(m => (NSMenuItem)objects[(string)m.Attribute("id")]).FirstOrDefault(),   // made before it
                };
            foreach (var custom in app.Parent.Elements("customObject"))
                Connect(custom, objects[(string)custom.Attribute("id")]);
            foreach (var item in app.Descendants("menuItem"))
                Join(item, (NSMenuItem)objects[(string)item.Attribute("id")], null);

            var controller = (NSWindowController)Instantiate(byId[(string)doc.Root.Attribute("initialViewController")]);
            var main = controller.ContentViewController;
            windows.Add(controller.Window);
            main.ViewDidLoad();
            NSApplication.SharedApplication.Delegate?.DidFinishLaunching(new NSNotification());
            Print("=== Window: " + byId.Values.First(e => e.Name == "window").Attribute("title")?.Value + "   (" + Help + ")");
            main.ViewWillAppear();
            main.ViewDidAppear();
            Screen();

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) queue.Add(line);
                queue.Add(Eof);
            }) { IsBackground = true }.Start();

            string command;
            while ((command = ReadLine()) != null)
                Execute(() => Command(command.Trim()));
        }

        static Type TypeFor(string name) =>
            Assembly.GetEntryAssembly().GetTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == name)
            ?? Assembly.GetEntryAssembly().GetTypes().FirstOrDefault(t => t.Name == name);

        static object Create(XElement e, Type fallback = null)
        {
            string custom = (string)e.Attribute("customClass");
            Type type = (custom != null ? TypeFor(custom) : null) ?? fallback;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            return type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null) != null
                ? Activator.CreateInstance(type, flags, null, new object[] { IntPtr.Zero }, null)
                : Activator.CreateInstance(type, true);
        }

        static readonly Dictionary<string, Type> controlTypes = new Dictionary<string, Type>
        {
            ["button"] = typeof(NSButton), ["textField"] = typeof(NSTextField), ["tableView"] = typeof(NSTableView),
            ["progressIndicator"] = typeof(NSProgressIndicator), ["levelIndicator"] = typeof(NSLevelIndicator),
            ["scrollView"] = typeof(NSScrollView), ["secureTextField"] = typeof(NSTextField),
        };

        /// <summary>Makes a window controller with its window and content, or a view controller with its controls.</summary>
        static NSObject Instantiate(XElement e)
        {
            if (e.Name == "windowController")
            {
                var wc = (NSWindowController)Create(e);
                var window = (NSWindow)Create(e.Element("window"), typeof(NSWindow));
                var content = e.Element("connections")?.Elements("segue").FirstOrDefault(s => (string)s.Attribute("kind") == "relationship");
                wc.Window = window;
                wc.ContentViewController = (NSViewController)Instantiate(byId[(string)content.Attribute("destination")]);
                window.Content = wc.ContentViewController;
                return wc;
            }
            var vc = (NSViewController)Create(e);
            scenes[vc] = e;
            objects[(string)e.Attribute("id")] = vc;
            // Every control of a scene is made here at once; AppKit loads a view controller's view
            // only when it is first asked for and calls ViewDidLoad then, while this host calls
            // ViewDidLoad itself.
            foreach (var c in e.Descendants().Where(d => controlTypes.ContainsKey(d.Name.LocalName) && d.Attribute("id") != null))
            {
                var control = (NSView)Create(c, controlTypes[c.Name.LocalName]);
                control.Hidden = (string)c.Attribute("hidden") == "YES";
                if (control is NSButton b) b.Title = (string)c.Attribute("title") ?? (string)c.Element("buttonCell")?.Attribute("title") ?? "";
                if (control is NSTextField f) f.Editable = c.Elements().Any(x => (string)x.Attribute("key") == "cell" && (string)x.Attribute("editable") == "YES");
                if (control is NSTableView table)
                    foreach (var col in c.Descendants("tableColumn"))
                    {
                        var column = new NSTableColumn
                        {
                            Title = (string)col.Element("tableHeaderCell")?.Attribute("title") ?? "",
                            Identifier = (string)col.Attribute("identifier") ?? "",
                            SortKey = (string)col.Element("sortDescriptor")?.Attribute("sortKey"),
                        };
                        objects[(string)col.Attribute("id")] = column;
                        table.Columns.Add(column);
                    }
                objects[(string)c.Attribute("id")] = control;
            }
            Connect(e, vc);
            foreach (var c in e.Descendants().Where(d => controlTypes.ContainsKey(d.Name.LocalName) && d.Attribute("id") != null))
                if (objects[(string)c.Attribute("id")] is NSControl control)
                {
                    control.Name = control.Name ?? (control is NSButton b && b.Title != "" ? b.Title : null);
                    Join(c, control, vc);
                }
            return vc;
        }

        /// <summary>Sets each [Outlet] property the element's connections name.</summary>
        static void Connect(XElement e, object owner)
        {
            foreach (var outlet in e.Elements("connections").Elements("outlet"))
            {
                string name = (string)outlet.Attribute("property");
                var target = objects[(string)outlet.Attribute("destination")];
                owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, target);
                if (target is NSView view) view.Name = name;
            }
        }

        /// <summary>Joins a control's or menu item's action and segue to what a click does.</summary>
        static void Join(XElement e, NSObject control, NSViewController owner)
        {
            Action clicked = null;
            selectors[control] = e.Elements("connections").Elements("action").Select(a => (string)a.Attribute("selector")).ToArray();
            foreach (var action in e.Elements("connections").Elements("action"))
            {
                string selector = (string)action.Attribute("selector");
                objects.TryGetValue((string)action.Attribute("target") ?? "", out object target);
                clicked += () => Invoke(target ?? owner ?? (object)NSApplication.SharedApplication.Delegate, selector, control);
            }
            foreach (var segue in e.Elements("connections").Elements("segue"))
                clicked += () => Present(owner ?? MainController, segue, control);
            if (control is NSControl c) c.Clicked += clicked;
            if (control is NSMenuItem m) m.Clicked += clicked;
        }

        static bool Sends(NSObject control, string selector) => selectors.TryGetValue(control, out var sent) && sent.Contains(selector);

        static MethodInfo ActionMethod(object target, string selector) =>
            target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.GetCustomAttributes<ActionAttribute>(true).Any(a => a.Selector == selector));

        static void Invoke(object target, string selector, object sender)
        {
            // When the target lacks the action, the main controller and then the delegate are
            // tried, and a missing action only prints a line; AppKit sends a targeted action to
            // that target alone.
            var method = ActionMethod(target, selector) ?? ActionMethod(MainController, selector) ?? ActionMethod(NSApplication.SharedApplication.Delegate, selector);
            if (method == null) { Print("=== No action " + selector); return; }
            method.Invoke(method.DeclaringType.IsInstanceOfType(target) ? target : method.DeclaringType.IsInstanceOfType(MainController) ? (object)MainController : NSApplication.SharedApplication.Delegate, new[] { sender });
        }

        static NSViewController MainController => windows[0].Content;
        public static NSWindow TopWindow => windows.LastOrDefault();

        public static void PerformSegue(NSViewController source, string identifier, NSObject sender)
        {
            // Looks first in the source's scene and then among the segues of every scene; AppKit's
            // PerformSegue finds only the source's own segues and raises an exception otherwise.
            var segue = (scenes.TryGetValue(source, out var scene) ? scene.Descendants("segue") : Enumerable.Empty<XElement>())
                .Concat(byId.Values.SelectMany(x => x.Elements("connections").Elements("segue")))
                .FirstOrDefault(s => (string)s.Attribute("identifier") == identifier);
            if (segue == null) throw new InvalidOperationException("No segue " + identifier);
            Present(source, segue, sender);
        }

        static void Present(NSViewController source, XElement segue, NSObject sender)
        {
            var made = Instantiate(byId[(string)segue.Attribute("destination")]);
            var vc = made as NSViewController ?? ((NSWindowController)made).ContentViewController;
            source.PrepareForSegue(new NSStoryboardSegue((string)segue.Attribute("identifier"), source, vc), sender);
            // Every presented scene, sheet or not, gets its own entry in the window list and is
            // not attached to the source's window.
            var window = new NSWindow { Content = vc };
            windows.Add(window);
            vc.ViewDidLoad();
            Print("=== " + ((string)segue.Attribute("kind") == "sheet" ? "Sheet" : "Window") + ": " + vc.GetType().Name + "   (commands go to it until it closes)");
            vc.ViewWillAppear();
            vc.ViewDidAppear();
            Screen();
        }

        public static void Dismiss(NSViewController vc)
        {
            var window = windows.Skip(1).FirstOrDefault(w => w.Content == vc);
            if (window == null) return;
            windows.Remove(window);
            vc.ViewWillDisappear();
            vc.ViewDidDisappear();
            Print("=== Closed: " + vc.GetType().Name);
        }

        public static void CloseWindow(NSWindow window)
        {
            if (window != windows[0]) { Dismiss(window.Content); return; }
            window.Content.ViewWillDisappear();
            window.Content.ViewDidDisappear();
            var app = NSApplication.SharedApplication;
            if (app.Delegate?.ApplicationShouldTerminateAfterLastWindowClosed(app) == true) app.Terminate(window);
        }

        public static void PrintTable(NSTableView table)
        {
            shownTable = table;
            var rows = Enumerable.Range(0, table.RowCount).Select(table.Row).ToList();
            var header = table.Columns.Select(c => c.Title).Concat(new[] { "" }).ToArray();
            var widths = header.Select((h, i) => Math.Max(h.Length, rows.Select(r => r[i].Length).DefaultIfEmpty(0).Max())).ToArray();
            Func<string[], string> line = cells => string.Join(" | ", cells.Take(cells.Last() == "" ? cells.Length - 1 : cells.Length).Select((c, i) => c.PadRight(widths[i]))).TrimEnd();
            var text = new List<string> { "=== Table " + table.Name, "      " + line(header) };
            text.AddRange(rows.Select((r, i) => (i + 1).ToString().PadLeft(4) + "  " + line(r)));
            Print(string.Join(Environment.NewLine, text));
        }

        static IEnumerable<NSView> Controls(NSViewController vc) =>
            objects.Where(o => o.Value is NSView && scenes.TryGetValue(vc, out var s) && s.Descendants().Any(d => (string)d.Attribute("id") == o.Key)).Select(o => (NSView)o.Value);

        static void Screen()
        {
            var vc = TopWindow.Content;
            foreach (var v in Controls(vc).Where(v => v.Name != null && !v.Hidden))
                Print("  " + v.Name + (v is NSTextField t ? ": " + t.StringValue : v is NSButton b ? " [button" + (b.Enabled ? "" : ", disabled") + "]" : ""));
            if (vc == MainController)
                Print("  menu: " + string.Join(", ", objects.Values.OfType<NSMenuItem>().Where(m => !m.Hidden && m.Clicked != null).Select(m => m.Title + (m.Usable ? "" : " [disabled]"))));
        }

        static void Command(string line)
        {
            if (line.Length == 0) return;
            string[] words = line.Split(new[] { ' ' }, 3);
            string arg = line.Contains(' ') ? line.Substring(line.IndexOf(' ') + 1) : "";
            var vc = TopWindow.Content;
            var controls = Controls(vc).ToList();
            switch (words[0])
            {
                case "help": Print(Help); break;
                case "quit": Environment.Exit(0); break;
                case "screen": Screen(); break;
                case "table": PrintTable(shownTable ?? controls.OfType<NSTableView>().First()); break;
                case "close": if (TopWindow == windows[0]) windows[0].PerformClose(windows[0]); else TopWindow.Close(); break;
                case "click":
                    // An action selector reaches the program only through a shown control or menu item that sends it;
                    // a disabled one, or an item under a disabled one, takes no click.
                    string selector = arg.EndsWith(":") ? arg : arg + ":";
                    var control = controls.OfType<NSControl>().FirstOrDefault(c => (c.Name == arg || Sends(c, selector)) && !c.Hidden);
                    if (control != null) { if (control.Enabled) control.PerformClick(control); else Print("=== " + arg + " is disabled"); break; }
                    var item = vc == MainController ? objects.Values.OfType<NSMenuItem>().FirstOrDefault(m => (m.Title == arg || Sends(m, selector)) && !m.Hidden && m.Clicked != null) : null;
                    if (item != null) { if (item.Usable) item.Clicked(); else Print("=== " + arg + " is disabled"); break; }
                    Print("=== No action " + selector);
                    break;
                case "type":
                    // Typing reaches only a shown, enabled, editable field.
                    var field = controls.OfType<NSTextField>().FirstOrDefault(c => c.Name == words[1] && !c.Hidden);
                    if (field == null) { Print("=== No field " + words[1]); break; }
                    if (!field.Enabled || !field.Editable) { Print("=== " + words[1] + (field.Enabled ? " is not editable" : " is disabled")); break; }
                    field.Type(words.Length > 2 ? words[2] : "");
                    break;
                case "check":
                    var table = shownTable ?? controls.OfType<NSTableView>().First();
                    var box = table.ViewAt(table.Columns.First(c => c.Title == ""), int.Parse(arg) - 1)?.Subviews.OfType<NSButton>().FirstOrDefault();
                    if (box == null) break;
                    box.State = box.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                    box.PerformClick(box);
                    PrintTable(table);
                    break;
                case "sort":
                    var t = shownTable ?? controls.OfType<NSTableView>().First();
                    t.ClickHeader(t.Columns.First(c => c.Title == (arg == "check" ? "" : arg)));
                    break;
                default: Print("=== Unknown command. " + Help); break;
            }
        }
    }
}

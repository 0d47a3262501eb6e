// Text-mode stand-in for Xamarin.Mac's Foundation, which only exists on macOS: the members the
// Cloning_Mac files call, doing their work on this machine (folders under the home folder, a
// settings file, the program's folder and Info.plist, the host's addresses). See AppKit.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace System
{
    /// <summary>Xamarin's native-sized integer, as the program's table code uses it.</summary>
    public struct nint
    {
        readonly long value;
        public nint(long v) { value = v; }
        public static implicit operator nint(int v) => new nint(v);
        public static implicit operator nint(long v) => new nint(v);
        public static explicit operator int(nint v) => (int)v.value;
        public static implicit operator long(nint v) => v.value;
        public override string ToString() => value.ToString();
    }
}

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public class NSObject : IDisposable
    {
        public NSObject() { }
        /// <summary>
        /// Ignores the handle here; in Xamarin.Mac this constructor wraps the native object the
        /// handle points to.
        /// </summary>
        public NSObject(IntPtr handle) { }
        public NSObject Self => this;
        public void InvokeOnMainThread(Action action) => AppKit.NSApplication.RunOnMain(action);
        /// <summary>
        /// Empty here; Xamarin.Mac's Dispose releases the native object the instance holds.
        /// </summary>
        public void Dispose() { }
    }

    public class NSNotification : NSObject { }

    public class NSString : NSObject
    {
        readonly string value;
        public NSString(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public enum NSSearchPathDirectory { LibraryDirectory, DesktopDirectory, CachesDirectory }
    public enum NSSearchPathDomain { User }

    /// <summary>The user's folders: ~/Library, ~/Desktop and ~/Library/Caches.</summary>
    public static class NSSearchPath
    {
        /// <summary>
        /// Ignores domain and expandTilde and builds the path from the home folder; it also creates
        /// the folder, which Foundation's call does not.
        /// </summary>
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domain, bool expandTilde)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string path = directory == NSSearchPathDirectory.DesktopDirectory ? Path.Combine(home, "Desktop")
                : directory == NSSearchPathDirectory.LibraryDirectory ? Path.Combine(home, "Library")
                : Path.Combine(home, "Library", "Caches");
            Directory.CreateDirectory(path);    // present on every Mac
            return new[] { path };
        }
    }

    /// <summary>The user's settings, kept in ~/Library/Preferences/&lt;program&gt;.xml.</summary>
    public class NSUserDefaults : NSObject
    {
        static NSUserDefaults standard;
        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Reads an XML file of string values, not the preferences property list that macOS keeps
        /// for the bundle identifier.
        /// </summary>
        NSUserDefaults(string file)
        {
            this.file = file;
            if (File.Exists(file))
                foreach (var e in XDocument.Load(file).Root.Elements("value"))
                    values[(string)e.Attribute("key")] = e.Value;
        }

        public static NSUserDefaults StandardUserDefaults =>
            standard ?? (standard = new NSUserDefaults(Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User, true)[0],
                "Preferences", Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + ".xml")));

        public string StringForKey(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
        public void SetString(string value, string key) { lock (values) values[key] = value; }

        public bool Synchronize()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            lock (values)
                new XDocument(new XElement("defaults", values.Select(kv => new XElement("value", new XAttribute("key", kv.Key), kv.Value)))).Save(file);
            return true;
        }
    }

    /// <summary>The program's bundle: its folder, with Info.plist beside the exe and its resources in Resources/.</summary>
    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();
        public string BundlePath => Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

        public NSObject ObjectForInfoDictionary(string key)
        {
            // Reads Info.plist from the program's folder on every call, where a real bundle keeps
            // it in Contents and loads it once; every value comes back as an NSString, even one a
            // real bundle would give as a number.
            var plist = System.Xml.XmlReader.Create(Path.Combine(BundlePath, "Info.plist"), new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore });
            var dict = XDocument.Load(plist).Root.Element("dict").Elements().ToList();
            int i = dict.FindIndex(e => e.Name == "key" && e.Value == key);
            return i < 0 || i + 1 >= dict.Count ? null : new NSString(dict[i + 1].Value);
        }

        public string PathForResource(string name, string type)
        {
            string path = Path.Combine(BundlePath, "Resources", string.IsNullOrEmpty(type) ? name : name + "." + type);
            return File.Exists(path) ? path : null;
        }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string path) { Path = path; }
        public string Path { get; }
        public static NSUrl FromFilename(string path) => new NSUrl(path);
        public static NSUrl CreateFileUrl(string[] pathComponents) => new NSUrl(System.IO.Path.Combine(pathComponents));
        public override string ToString() => "file://" + Path;
    }

    public class NSFileManager : NSObject
    {
        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);
    }

    /// <summary>This machine: the addresses of its network interfaces.</summary>
    public class NSHost : NSObject, IEnumerable<IPAddress>
    {
        public static NSHost Current => new NSHost();

        public IEnumerator<IPAddress> GetEnumerator() =>
            NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending) { Key = key; Ascending = ascending; }
        public string Key { get; }
        public bool Ascending { get; }
    }
}

namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X, Y, Width, Height;
    }
}

namespace CoreFoundation
{
    /// <summary>Named by the program's usings only.</summary>
    static class Unused { }
}

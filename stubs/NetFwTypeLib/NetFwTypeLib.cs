// Stand-in for the Windows Firewall COM interop (NetFwTypeLib), which exists only on Windows.
// It declares the members that Main.cs and OpenNetFw.cs call so the program compiles; nothing
// here implements them, and under Mono the firewall code does not run (README.md, stubs/).
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        bool Enabled { get; set; }
        string InterfaceTypes { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}

/*
 * Runs the macOS program as a child process and turns its console into something tests can wait on
 * and read. The constructor power-cycles the projectors, starts the program under mono and
 * collects every output line into a shared list, and Send writes commands to its input. Await,
 * Answer and Ready consume that list in order through a shared mark, while Table, Row and ToString
 * read it without moving the mark. MacTests checks the first screen: the projector table and
 * Select all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Cloning.Tests
{
    /// <summary>The macOS program, started as the README starts it, on the text-mode stand-in of its frameworks.</summary>
    public sealed class MacApp : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public MacApp(params string[] args)
        {
            foreach (var p in Projectors.All) p.PowerCycle();
            // The program is located three directories above the test assembly's folder.
            string exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MacApp).Assembly.Location), "..", "..", "..",
                "002_CloningMac", "src", "Cloning_Mac", "bin", "Cloning_Mac.exe"));
            // Only the program path is quoted; the switches are joined with single spaces exactly
            // as given.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            });
            // Lines arrive on another thread, so every access to output takes the same lock; a
            // null line marks the end of the stream and is not stored.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        public void Send(string command) => process.StandardInput.WriteLine(command);

        /// <summary>The rows of the table printed last, as its cells.</summary>
        public List<string[]> Table()
        {
            lock (output)
            {
                // The latest "=== Table" line starts the newest listing. The line after it is
                // skipped as the header, and the rows are the following lines indented by three
                // spaces. Each row drops its first six characters and is split on '|' into trimmed
                // cells. With no table printed yet, the result is empty.
                int start = output.FindLastIndex(l => l.StartsWith("=== Table"));
                if (start < 0) return new List<string[]>();
                return output.Skip(start + 2).TakeWhile(l => l.StartsWith("   ")).Select(l => l.Substring(6).Split('|').Select(c => c.Trim()).ToArray()).ToList();
            }
        }

        public bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 100 ms until the condition holds or the time runs out; with 0 seconds
            // the condition is never evaluated and the result is false.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        /// <summary>
        /// Index of the first output line that Await may still match; it only moves forward.
        /// </summary>
        int mark;

        /// <summary>Waits for a line, printed after the last one awaited, that contains <paramref name="text"/>.</summary>
        public string Await(string text, int seconds = 30)
        {
            string found = null;
            WaitFor(() =>
            {
                lock (output)
                {
                    // Searching from mark means a line is matched at most once, so awaiting the
                    // same text twice needs two printed lines. On timeout null is returned and
                    // mark stays where it was.
                    int i = output.FindIndex(mark, l => l.Contains(text));
                    if (i >= 0) { found = output[i]; mark = i + 1; }
                    return found != null;
                }
            }, seconds);
            return found;
        }

        /// <summary>Waits for an alert, answers it with the button of that number, and returns its text.</summary>
        public string Answer(int button = 1, int seconds = 30)
        {
            // Returns null without sending anything when no alert appears in time.
            if (Await("=== Alert", seconds) == null) return null;
            int start = mark;
            Await("(number, empty: 1)");
            string text;
            // Once the prompt is found, mark is one past it, so the lines taken are those between
            // the alert header and the prompt. For example, a header at entry 10 and a prompt at
            // entry 13 give start 11 and mark 14, which takes entries 11 and 12.
            lock (output) text = string.Join(" ", output.Skip(start).Take(mark - start - 1).Select(l => l.Trim()));
            Send(button.ToString());
            return text;
        }

        /// <summary>Clicks a control, sending what the open panel it opens asks for.</summary>
        public void Choose(string click, string path)
        {
            Send("click " + click);
            Await("=== Open panel");
            Send(path);
        }

        /// <summary>Waits until the main screen's buttons are enabled, as after start-up or a job.</summary>
        public bool Ready() => WaitFor(() =>
        {
            Send("screen");
            // Each attempt sends "screen" and waits up to 5 seconds. Only the exact line ending
            // right after "[button]" counts; any other text after "[button" fails the attempt, and
            // the loop asks again for up to 60 seconds.
            return Await("  ReadButton [button", 5) == "  ReadButton [button]";
        }, 60);

        /// <summary>
        /// Null when the address is not in the latest table.
        /// </summary>
        public string[] Row(string ip) => Table().FirstOrDefault(r => r[3] == ip);

        public override string ToString() { lock (output) return string.Join("\n", output); }

        public void Dispose()
        {
            // Quit is sent only to a program still running, and one that has not exited after 10
            // seconds is killed.
            if (!process.HasExited) Send("quit");
            if (!process.WaitForExit(10000)) process.Kill();
        }
    }

    [Collection("ui")]
    public class MacTests
    {
        public MacTests() { Projectors.Reset(); }

        [Fact]
        public void Mac_program_shows_its_main_screen_lists_the_projectors_and_Select_all_checks_them()
        {
            var addresses = new[] { Projectors.P1.Address, Projectors.P2.Address, Projectors.P3.Address };
            using (var mac = new MacApp())
            {
                // Waits until all three addresses are listed with "No password", then compares one
                // full row cell by cell.
                Assert.True(mac.WaitFor(() => addresses.All(a => mac.Table().Any(r => r[3] == a && r[5] == "No password")), 60), mac.ToString());
                var row = mac.Table().First(r => r[3] == "127.0.0.4");
                Assert.Equal(new[] { "[ ]", "Projector-3", "LP-EU5002", "127.0.0.4", "", "No password" }, row);
                // Select all is checked through the table, by waiting until every address shows
                // "[x]".
                mac.Send("click Select all");
                Assert.True(mac.WaitFor(() => addresses.All(a => mac.Table().Any(r => r[3] == a && r[0] == "[x]"))));
            }
        }
    }
}

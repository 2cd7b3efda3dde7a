// Test helper: starts the back-end stand-in (stubs/Server) on a fresh copy of its data and the app's
// start (stubs/Host), types the Host's commands and reads its text screen, as a user would.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace phoneApp.Tests
{
    public sealed class Phone : IDisposable
    {
#if DEBUG
        const string Configuration = "Debug";
#else
        const string Configuration = "Release";
#endif
        static readonly string Root = FindRoot(AppContext.BaseDirectory);
        static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "phoneApp.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        static string Built(string project) => Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        readonly string folder = Directory.CreateTempSubdirectory("phoneapp-").FullName;
        readonly StringBuilder serverLog = new StringBuilder();
        readonly StringBuilder output = new StringBuilder();
        Process server, host;
        readonly string culture;
        Action<string> send;
        int mark;

        /// <summary>Starts the server on the seed data (changed by <paramref name="change"/>) and the app
        /// (on a phone set to <paramref name="culture"/>, if given).</summary>
        public Phone(Action<JsonObject> change = null, bool start = true, string culture = null)
        {
            this.culture = culture;
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "Server", "data.json"))).AsObject();
            change?.Invoke(data);
            File.WriteAllText(Path.Combine(folder, "data.json"), data.ToJsonString());
            server = Run(Built("Server"), serverLog);
            server.StartInfo.Environment["Logging__LogLevel__Microsoft.AspNetCore"] = "Warning";
            server.StartInfo.Environment["PHONEAPP_SERVER_DATA"] = Path.Combine(folder, "data.json");
            server.Start();
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            Until(() => Text(serverLog).Contains("Now listening on") || server.HasExited, "the server to listen");
            if (server.HasExited) throw new InvalidOperationException("The server did not start:\n" + ServerLog);
            if (start) Start();
        }

        Process Run(string dll, StringBuilder log)
        {
            var process = new Process { StartInfo = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = folder } };
            process.StartInfo.Environment["PHONEAPP_SETTLE_MS"] = "300";
            process.StartInfo.Environment["PHONEAPP_PROPERTIES"] = Path.Combine(folder, "properties.json");
            if (culture != null) process.StartInfo.Environment["PHONEAPP_CULTURE"] = culture;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            return process;
        }

        /// <summary>Starts the app (again, with the properties it saved before) and waits for the login page.</summary>
        public void Start()
        {
            Quit();
            lock (output) { output.Clear(); mark = 0; }
            host = Run(Built("Host"), output);
            host.Start();
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            send = host.StandardInput.WriteLine;
            WaitFor("Version ");
        }

        /// <summary>Starts the app inside the test's own process (once a process), so that a test can
        /// let the clock of the app's inactivity check pass.</summary>
        public void StartHere()
        {
            Environment.SetEnvironmentVariable("PHONEAPP_SETTLE_MS", "300");
            Environment.SetEnvironmentVariable("PHONEAPP_PROPERTIES", Path.Combine(folder, "properties.json"));
            var lines = new BlockingCollection<string>();
            Console.SetIn(new Lines(lines));
            Console.SetOut(new Sink(output));
            send = lines.Add;
            new Thread(() => Host.Program.Main()) { IsBackground = true }.Start();
            WaitFor("Version ");
        }

        class Lines : TextReader
        {
            readonly BlockingCollection<string> lines;
            public Lines(BlockingCollection<string> lines) { this.lines = lines; }
            public override string ReadLine() => lines.Take();
        }

        class Sink : TextWriter
        {
            readonly StringBuilder log;
            public Sink(StringBuilder log) { this.log = log; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { lock (log) log.Append(value); }
            public override void Write(string value) { lock (log) log.Append(value); }
        }

        /// <summary>Stops the app as closing it on the phone does.</summary>
        public void Quit()
        {
            if (host == null || host.HasExited) return;
            host.StandardInput.WriteLine("quit");
            if (!host.WaitForExit(10000)) host.Kill(true);
        }

        static string Text(StringBuilder log) { lock (log) return log.ToString(); }

        static void Until(Func<bool> done, string what, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("Waited for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>What the Host printed since the last command.</summary>
        public string Output { get { lock (output) return output.ToString(mark, output.Length - mark); } }

        public string ServerLog => Text(serverLog);

        /// <summary>The last screen the Host printed.</summary>
        public string Screen { get { var all = Text(output); return all.Substring(Math.Max(0, all.LastIndexOf("==== "))); } }

        /// <summary>Waits until the Host has printed the text since the last command; returns the screen.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            try { Until(() => Output.Contains(text) && Screen.Contains(text), "\"" + text + "\"", seconds); }
            catch (TimeoutException) { throw new TimeoutException("Waited for \"" + text + "\"; the Host printed:\n" + Output + "\nServer:\n" + ServerLog); }
            Settle();
            return Screen;
        }

        /// <summary>Waits until the Host has printed nothing new for a while (a redraw comes within 300 ms).</summary>
        void Settle()
        {
            var length = -1;
            Until(() => { var now = Text(output).Length; var quiet = now == length; length = now; if (!quiet) Thread.Sleep(350); return quiet; }, "the screen to settle");
        }

        /// <summary>Sends one command and waits until the Host has carried it out and printed the screen.</summary>
        public void Do(string command)
        {
            lock (output) mark = output.Length;
            send(command);
            Until(() => Regex.IsMatch(Output, "^> " + Regex.Escape(command) + "\n(.*\n)*==== ", RegexOptions.Multiline), "the command " + command);
        }

        /// <summary>The number of the element on the last screen whose line starts with the text, once
        /// the screen has stopped changing (a redraw renumbers the elements); a screen whose lines
        /// are still arriving is read again.</summary>
        public int Number(string line, int nth = 1)
        {
            Settle();
            MatchCollection found = null;
            try { Until(() => (found = Regex.Matches(Screen, @"^\[(\d+)\] " + Regex.Escape(line), RegexOptions.Multiline)).Count >= nth, "\"" + line + "\"", 5); }
            catch (TimeoutException) { throw new InvalidOperationException("No \"" + line + "\" on the screen:\n" + Screen + "\nprinted:\n" + Output); }
            return int.Parse(found[nth - 1].Groups[1].Value);
        }

        public void Type(string placeholder, string text, int nth = 1) => OnElement(() => "type " + Number("Entry (" + placeholder + ")", nth) + " " + text);

        public void Tap(string line, int nth = 1) => OnElement(() => "tap " + Number(line, nth));

        /// <summary>Sends a command on an element read from the screen; when the page was redrawn
        /// between the reading and the command and the Host refuses the element, reads it again once.</summary>
        void OnElement(Func<string> command)
        {
            Do(command());
            if (Regex.IsMatch(Output, @"^! (No element|Element) \d+", RegexOptions.Multiline)) Do(command());
        }

        /// <summary>Starts everything, logs in (as Jane unless told) and takes the steps that open the
        /// page under test; the processes are stopped when a step fails.</summary>
        public static Phone Open(Action<Phone> steps, Action<JsonObject> change = null, string username = "jane@example.com", string password = "Heating#Oil2026", string culture = null)
        {
            var phone = new Phone(change, culture: culture);
            try
            {
                phone.Login(username, password);
                steps(phone);
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>Toggles the switch printed just before the label.</summary>
        public void Toggle(string label) => OnElement(() => "toggle " + (Number("Label: " + label) - 1));

        /// <summary>On a payment page: opens the new-card form, picks the card company and types the number.</summary>
        public void NewCard(int company, string number)
        {
            Tap("Button: New Card");
            WaitFor("Picker (Card company)");
            Do("pick " + Number("Picker (Card company)") + " " + company);
            Type("Card number", number);
        }

        /// <summary>On a payment page: accepts the policy, confirms and pays.</summary>
        public void ConfirmPayment()
        {
            Toggle("I have read and accept the payment policy");
            Toggle("I confirm this payment");
            Tap("Button: Confirm Payment");
        }

        public void Login(string username, string password)
        {
            Type("Username", username);
            Type("Password", password);
            Tap("Button: Login");
        }

        public void Dispose()
        {
            try { Quit(); } catch (Exception) { host?.Kill(true); }
            server.Kill(true);
            server.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}

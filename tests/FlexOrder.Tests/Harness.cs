/*
 * Hosts Form1 for the tests. It can start the Python stub on a free local port and point the
 * baseUrl setting at it before Form1 is built, then shows the form and reaches its private fields
 * and methods by reflection. Answering and WaitFor pump the window's messages, so modal boxes and
 * timers keep running while a test waits. Tests run one at a time because they share one settings
 * object and the process-wide list of open forms.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FlexOrder;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FlexOrder.Tests
{
    /// <summary>Form1 as Program starts it, against its own run of stubs/fxservice.py.</summary>
    public sealed class Harness : IDisposable
    {
        public readonly Form1 Form;
        Process server;

        public static ApplicationSettingsBase Settings
        {
            // The settings are reached by reflection through Form1's assembly, so the tests read
            // and write the same Default instance the form uses; a value set through the indexer
            // stays in memory until Save.
            get { return (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("FlexOrder.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        public Harness(bool withServer = true)
        {
            if (withServer)
                StartServer();
            Form = new Form1();
            Form.Show();
            Application.DoEvents();
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port; the listener is stopped at once so the
            // number can be handed on.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        void StartServer()
        {
            int port = FreePort();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until it finds a directory holding
            // stubs/fxservice.py, which becomes the stub's working directory.
            while (!File.Exists(Path.Combine(root, "stubs/fxservice.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            server = Process.Start(new ProcessStartInfo("python3", "stubs/fxservice.py --port " + port) { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the stub writes its first line, so the form is not built before the
            // stub has started.
            server.StandardOutput.ReadLine();
            Settings["baseUrl"] = "http://localhost:" + port;
        }

        public void StopServer()
        {
            server.Kill();
            server.WaitForExit();
        }

        public T Get<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Set(string name, object value)
        {
            typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);
        }

        public object Invoke(string name, params object[] args)
        {
            // The args become the method's parameters, for example sender and e for an event
            // handler; a name with no matching non-public instance member gives a null lookup and
            // throws.
            return typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        public void Login(string pw = "demo")
        {
            Get<TextBox>("textBox1").Text = "demo";
            Get<TextBox>("textBox2").Text = pw;
            Get<Button>("LoginButton").PerformClick();
        }

        /// <summary>Runs act, answering each modal form with answer (OK by default); returns the message box texts.</summary>
        public static List<string> Answering(Action act, Action<Form> answer = null)
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            // A Windows Forms timer fires on the message loop that a modal dialog runs, so it
            // reaches boxes opened inside act. Each tick handles only the first modal form. If
            // that form has a msgbox_text field, its text is recorded and the form is closed with
            // OK; any other form goes to answer when one is given, and otherwise is closed with
            // OK.
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (!open.Modal)
                        continue;
                    FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                        texts.Add((string)text.GetValue(open));
                    if (answer != null && text == null)
                        answer(open);
                    else
                        open.DialogResult = DialogResult.OK;
                    return;
                }
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
            return texts;
        }

        /// <summary>Lets the window's timers and events run until done() holds or five seconds pass.</summary>
        public static void WaitFor(Func<bool> done)
        {
            // Returns without failing when time runs out; the caller's asserts decide the outcome.
            for (DateTime end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        public void Dispose()
        {
            Form.Dispose();
            // StopServer may already have run inside a test, so a stub that has exited is not
            // stopped again.
            if (server != null && !server.HasExited)
                StopServer();
        }
    }
}

/*
 * Provides shared setup and helpers for the fixtures. StoreTest gives each test a fresh temporary
 * directory, points the store, clipboard and device ID at it through environment variables, runs
 * the issuing program for token files and numeric records, recomputes expected tokencodes from the
 * stored seed, and reaches private members by reflection. Ui answers modal forms from a timer on
 * the UI thread, so a test queues answers with Expect before the call that opens forms and checks
 * them with Done afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NUnit.Framework;

namespace UiSmartphone.Tests
{
    /// <summary>
    /// Each test gets its own token store, clipboard and device ID; token files come from the
    /// token issuing stand-in, bin/lanvenex-issue.
    /// </summary>
    public class StoreTest
    {
        protected string dir;

        [SetUp]
        public void NewStore()
        {
            dir = Path.Combine(Path.GetTempPath(), "lanvenex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("LANVENEX_STORE", Path.Combine(dir, "store"));
            Environment.SetEnvironmentVariable("LANVENEX_CLIPBOARD", Path.Combine(dir, "clipboard"));
            Environment.SetEnvironmentVariable("LANVENEX_DEVICEID", "TEST-DEVICE");
            // CurrentToken.Instance outlives each test, so its event subscribers and PIN are
            // cleared here to keep earlier tests from leaking into this one.
            CurrentToken.Instance.ResetEvent();
            CurrentToken.Instance.Pin = "";
        }

        [TearDown]
        public void RemoveStore()
        {
            // Also fails the test if queued answers went unused or an unexpected form appeared.
            Ui.Done();
            Directory.Delete(dir, true);
        }

        internal static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process p = Process.Start(start);
            // Output is read to its end before waiting, so a program that fills the pipe cannot
            // block while this waits for its exit.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.AreEqual(0, p.ExitCode, program + " " + arguments);
            return output.Trim();
        }

        /// <summary>Issues a token file; options as lanvenex-issue file takes them.</summary>
        protected string Issue(string name, string options, string fileName = null)
        {
            string file = Path.Combine(dir, (fileName ?? name) + ".sdtid");
            Run("./lanvenex-issue", "file -o " + file + " -n " + name + " " + options);
            return file;
        }

        protected string Numeric(string file, string options)
        {
            return Run("./lanvenex-issue", "numeric " + file + " " + options);
        }

        protected static int Install(string file)
        {
            return new InstallWorker(null).installFromFile(file);
        }

        /// <summary>The tokencode of the token with this serial, computed here from its seed.</summary>
        protected string Totp(string serial, long step)
        {
            string store = File.ReadAllText(Path.Combine(dir, "store"));
            // Finds the serial line, the digits line right after it, then lazily the first seed
            // line below; (\d) takes a single-digit count.
            Match m = Regex.Match(store, "serial=" + serial + "\ndigits=(\\d)\n(?:.*\n)*?seed=(\\w+)");
            byte[] seed = new byte[16];
            for (int i = 0; i < 16; i++)
                seed[i] = Convert.ToByte(m.Groups[2].Value.Substring(2 * i, 2), 16);
            // Reverse turns the little-endian bytes BitConverter gives on common platforms into
            // the big-endian counter that is hashed.
            byte[] counter = BitConverter.GetBytes(step);
            Array.Reverse(counter);
            byte[] mac = new HMACSHA1(seed).ComputeHash(counter);
            // The low four bits of the last of the 20 HMAC bytes pick an offset of 0 to 15, so
            // offset + 3 is at most 18 and stays inside the hash.
            int offset = mac[19] & 15;
            int binary = ((mac[offset] & 0x7f) << 24) | (mac[offset + 1] << 16) | (mac[offset + 2] << 8) | mac[offset + 3];
            int digits = int.Parse(m.Groups[1].Value);
            // Keeps the last digits and pads with zeros: a value of 12345 with 8 digits gives
            // 00012345.
            return (binary % (int)Math.Pow(10, digits)).ToString(new string('0', digits));
        }

        protected static long Step()
        {
            // Whole minutes since the Unix epoch: the cast truncates the seconds before the
            // integer division, so 125.7 s gives step 2.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds / 60;
        }

        internal static object Field(object target, string name)
        {
            // Looks only at fields declared on the runtime type, so a private field of a base
            // class is not found and GetValue on the null result throws.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>Sets a setting of the running program, as SecureID.Config would.</summary>
        internal static void Setting(string key, string value)
        {
            // Writes into the live settings table, so the change lasts until it is set back;
            // callers restore it in a finally block.
            Hashtable settings = (Hashtable)Field(ConfigProvider.Instance, "appSettings");
            settings[key] = value;
        }
    }

    /// <summary>
    /// Answers the modal forms and message boxes that the code under test opens, in order, and
    /// records their titles. A form that no step expects is cancelled and fails the test.
    /// </summary>
    internal static class Ui
    {
        private static Queue<Action<Form>> steps = new Queue<Action<Form>>();
        /// <summary>
        /// Forms already answered, so a form still open on the next tick is not answered twice.
        /// </summary>
        private static List<Form> handled = new List<Form>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread and only while a message loop runs, which a
        /// modal form or message box provides.
        /// </summary>
        private static Timer timer;
        internal static List<string> Titles = new List<string>();
        private static string unexpected;

        internal static void Expect(params Action<Form>[] actions)
        {
            steps = new Queue<Action<Form>>(actions);
            handled.Clear();
            Titles.Clear();
            unexpected = null;
            if (timer == null)
            {
                timer = new Timer();
                timer.Interval = 100;
                timer.Tick += new EventHandler(Tick);
            }
            timer.Start();
        }

        internal static void Done()
        {
            if (timer != null)
                timer.Stop();
            int left = steps.Count;
            steps.Clear();
            Assert.IsNull(unexpected, "unexpected form");
            Assert.AreEqual(0, left, "forms expected but not shown; seen: " + string.Join(", ", Titles.ToArray()));
        }

        private static void Tick(object sender, EventArgs e)
        {
            Form top = null;
            // The last visible modal form in OpenForms is taken as the one on top.
            foreach (Form f in Application.OpenForms)
                if (f.Visible && f.Modal)
                    top = f;
            if (top == null || handled.Contains(top))
                return;
            handled.Add(top);
            // Once hidden, the form is forgotten, so showing it again lets the next step answer
            // it.
            top.VisibleChanged += new EventHandler(Forget);
            Titles.Add(top.Text);
            if (steps.Count == 0)
            {
                unexpected = top.Text;
                // An unexpected form is cancelled so the test does not hang, and Done later fails
                // on it.
                top.DialogResult = DialogResult.Cancel;
                return;
            }
            steps.Dequeue()(top);
        }

        private static void Forget(object sender, EventArgs e)
        {
            handled.Remove((Form)sender);
        }

        /// <summary>Presses a message box button or chooses a menu item by its text.</summary>
        internal static Action<Form> Press(string text)
        {
            return delegate(Form f)
            {
                foreach (Control c in f.Controls)
                    if (c is Button && c.Text == text)
                    {
                        ((Button)c).PerformClick();
                        return;
                    }
                MenuItem item = Find(f.Menu.MenuItems, text);
                Assert.IsNotNull(item, "no " + text + " on " + f.Text);
                item.PerformClick();
            };
        }

        internal static MenuItem Find(Menu.MenuItemCollection items, string text)
        {
            // Depth-first: an item's submenus are searched before the next item, and the first
            // match wins.
            foreach (MenuItem item in items)
            {
                if (item.Text == text)
                    return item;
                MenuItem found = Find(item.MenuItems, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Types into a text box field of the form, then chooses a menu item.</summary>
        internal static Action<Form> Enter(string field, string value, string then)
        {
            return delegate(Form f)
            {
                ((TextBox)StoreTest.Field(f, field)).Text = value;
                Press(then)(f);
            };
        }
    }
}

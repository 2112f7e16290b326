/*
 * Checks behaviour that rests on the device side: the single-instance mutex, the stored licence
 * acceptance, clipboard text, help, the about box's device ID, and how the settings file, the
 * platform variable and live settings shape what is offered. Each test gets its store, clipboard
 * and device ID from StoreTest and answers modal forms through Ui.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;
using SecIDWrapper;

namespace UiSmartphone.Tests
{
    [TestFixture]
    public class DeviceTests : StoreTest
    {
        [Test]
        public void SecondCopyEndsAtOnce()
        {
            // Holding the named mutex with initial ownership makes the copy started next find it
            // taken; that copy must exit with code 0 within 30 seconds.
            IntPtr held = Win32.CreateMutex(IntPtr.Zero, true, "LanveNex");
            Assert.AreNotEqual(IntPtr.Zero, held);
            Process second = Process.Start("mono", "LanveNex.exe");
            bool ended = second.WaitForExit(30000);
            // A copy still running after the wait is killed before the assert, so a failure does
            // not leave it behind.
            if (!ended)
                second.Kill();
            Assert.IsTrue(ended);
            Assert.AreEqual(0, second.ExitCode);
            // Starting at 1 makes the later check prove the call wrote 0, so the second copy ended
            // before any licence acceptance was stored.
            int status = 1;
            SecIDLib.SecIDAPI_GetLicenseStatus(ref status);
            Assert.AreEqual(0, status);
        }

        [Test]
        public void AcceptedLicenceIsRemembered()
        {
            int status = 1;
            SecIDLib.SecIDAPI_GetLicenseStatus(ref status);
            Assert.AreEqual(0, status);
            // Accept is pressed on the licence screen that the private ShowLicenseScreen opens;
            // the status then reads 1.
            Ui.Expect(Ui.Press("Accept"));
            Call(new InitialHiddenForm(), "ShowLicenseScreen");
            Ui.Done();
            SecIDLib.SecIDAPI_GetLicenseStatus(ref status);
            Assert.AreEqual(1, status);
        }

        [Test]
        public void CopiedCodePastesBack()
        {
            Clipboard.SetClipboardText(IntPtr.Zero, "12345678");
            Assert.IsTrue(Clipboard.IsClipboardTextAvailable());
            TSFPasteEntry paste = new TSFPasteEntry(null);
            Call(paste, "paste_Click", null, EventArgs.Empty);
            Assert.AreEqual("12345678", paste.TSFString);

            // Text that another program put on the device's clipboard.
            File.WriteAllBytes(Path.Combine(dir, "clipboard"), Encoding.Unicode.GetBytes("h\u00e9llo"));
            // Reading back UTF-16 bytes written straight into the clipboard file that NewStore set
            // checks that non-ASCII text is decoded from that encoding.
            Assert.AreEqual("h\u00e9llo", Clipboard.GetClipboardText(IntPtr.Zero));
        }

        [Test]
        public void HelpContentsAsksTheDevice()
        {
            Assert.DoesNotThrow(HelpRunner.HelpContents);
        }

        [Test]
        public void AboutMoreShowsTheDeviceId()
        {
            string shown = null;
            // More opens its message box later, from the message loop, where the next step finds it.
            Ui.Expect(delegate(Form about) { about.BeginInvoke(new MethodInvoker(delegate { Ui.Press("More")(about); about.Close(); })); },
                      delegate(Form box) { shown = (string)Field(box, "msgbox_text"); Ui.Press("OK")(box); });
            new AboutBox(null).ShowDialog();
            Ui.Done();
            Assert.AreEqual(new string[] { "DraneRix", "Device ID" }, Ui.Titles.ToArray());
            // shown is the message box's private text, read before OK is pressed; it must be the
            // device ID that NewStore set.
            Assert.AreEqual("TEST-DEVICE", shown);
        }

        [Test]
        public void SettingsFileAndPlatformAreRead()
        {
            string config = "SecureID.Config";
            string original = File.ReadAllText(config);
            try
            {
                // The platform's answer replaces an isSmartphone that the file gives.
                File.WriteAllText(config, original.Replace("\"fileimport\" value=\"true\"", "\"fileimport\" value=\"false\"")
                    .Replace("\"enabledemo\" value=\"false\"", "\"enabledemo\" value=\"true\"")
                    .Replace("</appSettings>", "<add key=\"isSmartphone\" value=\"false\"/></appSettings>"));
                Environment.SetEnvironmentVariable("LANVENEX_PLATFORM", "SmartPhone");
                // The non-public constructor is called directly, so a fresh instance reads the
                // edited file instead of the ConfigProvider.Instance built earlier.
                ConfigProvider read = (ConfigProvider)Activator.CreateInstance(typeof(ConfigProvider), true);
                Assert.IsFalse(read.FileAllowed);
                Assert.IsTrue(read.DemoEnabled);
                Assert.IsTrue(read.TsfAllowed);
                Assert.IsTrue(read.IsSmartphone);
                Assert.IsFalse(read.CopyEnabled);
            }
            finally
            {
                // Restores the file and clears the platform variable even when an assert fails, so
                // later tests read the unchanged settings.
                File.WriteAllText(config, original);
                Environment.SetEnvironmentVariable("LANVENEX_PLATFORM", null);
            }
        }

        private static string[] InstallList()
        {
            ListView list = (ListView)Field(new InstallToken(null, false), "methodList");
            string[] items = new string[list.Items.Count];
            for (int i = 0; i < items.Length; i++)
                items[i] = list.Items[i].Text;
            return items;
        }

        [Test]
        public void InstallListFollowsTheSettings()
        {
            try
            {
                Assert.AreEqual(new string[] { "Web Download", "Import from File", "Paste Numeric Input", "Type Numeric Input" }, InstallList());
                // Setting changes the live settings of ConfigProvider.Instance, which the next
                // InstallToken reads; the finally block sets them back for later tests.
                Setting("fileimport", "false");
                Setting("isSmartphone", "true");
                Assert.AreEqual(new string[] { "Web Download", "Numeric Input" }, InstallList());
            }
            finally
            {
                Setting("fileimport", "true");
                Setting("isSmartphone", "false");
            }
        }
    }
}

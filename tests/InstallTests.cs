/*
 * Exercises token installation through InstallWorker and TokenInstaller: from files, with file
 * passwords, from numeric strings, and by web download with activation codes. Each test checks the
 * returned code and how many tokens the store then holds, counting the demo token that an empty
 * store already has.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SecIDWrapper;

namespace UiSmartphone.Tests
{
    [TestFixture]
    public class InstallTests : StoreTest
    {
        [Test]
        public void FileInstallMakesTheTokenActive()
        {
            Assert.AreEqual(SecIDLib.OK, Install(Issue("alice", "")));
            Assert.AreEqual("alice", CurrentToken.Instance.Name);
            // Two tokens: the demo token plus the one just installed.
            Assert.AreEqual(2, new TokenWorker().getTknCount());
        }

        [Test]
        public void FileInstallReportsEachRefusal()
        {
            string bound = Issue("bound", "-d OTHER-DEVICE");
            string garbage = Path.Combine(dir, "garbage.sdtid");
            File.WriteAllText(garbage, "not a token\n");
            string later = Path.Combine(dir, "later.sdtid");
            // Raises the version number in the file's header, and the next file changes its digit
            // count to 7; both are refused as unsupported rather than as bad format.
            File.WriteAllText(later, File.ReadAllText(Issue("later", "")).Replace("LanveNexToken 1", "LanveNexToken 2"));
            string sevenDigits = Path.Combine(dir, "seven.sdtid");
            File.WriteAllText(sevenDigits, File.ReadAllText(Issue("seven", "")).Replace("digits=8", "digits=7"));
            string first = Issue("same", "");
            // A second token with the nickname already in use, written to its own file name so the
            // first file stays intact.
            string sameName = Issue("same", "", "other");
            Install(first);

            Assert.AreEqual(SecIDLib.ERR_WRONG_DEVICE_ID, Install(bound));
            Assert.AreEqual(SecIDLib.ERR_FILE_FORMAT, Install(garbage));
            Assert.AreEqual(SecIDLib.ERR_UNSUPPORTED, Install(later));
            Assert.AreEqual(SecIDLib.ERR_UNSUPPORTED, Install(sevenDigits));
            Assert.AreEqual(SecIDLib.ERR_DUPLICATE_TOKEN, Install(first));
            Assert.AreEqual(SecIDLib.ERR_DUPLICATE_NICKNAME, Install(sameName));
            Assert.AreEqual(SecIDLib.ERR_FILE_NOT_FOUND, Install(Path.Combine(dir, "nosuch.sdtid")));
            // Only the first install added a token; every refusal left the store as it was.
            Assert.AreEqual(2, new TokenWorker().getTknCount());
        }

        [Test]
        public void ProtectedFileNeedsItsPasswordOnly()
        {
            string file = Issue("locked", "-p secret");
            InstallWorker worker = new InstallWorker(null);
            Assert.AreEqual(SecIDLib.ERR_DECRYPT, worker.installFromFile(file));
            Assert.AreEqual(SecIDLib.ERR_DECRYPT, worker.installFromFilePwd(file, "wrong"));
            Assert.AreEqual(SecIDLib.OK, worker.installFromFilePwd(file, "secret"));
            // The file's password does not protect the installed token.
            Assert.IsFalse(CurrentToken.Instance.HasPassword);
        }

        [Test]
        public void StoreHoldsEightTokens()
        {
            for (int i = 1; i <= 8; i++)
                Assert.AreEqual(SecIDLib.OK, Install(Issue("t" + i, "")));
            // Eight installed tokens on top of the demo token fill the store, so the ninth is
            // refused.
            Assert.AreEqual(SecIDLib.ERR_DB_FULL, Install(Issue("t9", "")));
        }

        [Test]
        public void FoundFileIsOfferedAndAsksForItsPassword()
        {
            ArrayList files = new ArrayList();
            files.Add(Issue("found", "-p secret"));
            // Steps in order: accept the offered file, type a wrong password, press Retry on the
            // error box, type the right one, confirm success; so Titles[2] is the error box.
            Ui.Expect(Ui.Press("Yes"), Ui.Enter("passphraseBox", "wrong", "OK"), Ui.Press("Retry"),
                      Ui.Enter("passphraseBox", "secret", "OK"), Ui.Press("OK"));
            new InstallWorker(null).InstallFiles(files);
            Ui.Done();
            Assert.AreEqual("Password Error.", Ui.Titles[2]);
            Assert.AreEqual("found", CurrentToken.Instance.Name);
        }

        private TokenInstaller.installReturn Numeric(string record)
        {
            // Runs the private numeric install on a record; StoreTest's two-argument Numeric is
            // the one that produces records.
            return (TokenInstaller.installReturn)Call(new TokenInstaller(null), "doTsfInstall", record);
        }

        [Test]
        public void NumericStringInstallsTheSameToken()
        {
            string file = Issue("alice", "-p filepw");
            string record = Numeric(file, "-k filepw");
            // With the same token already installed from the file, the numeric install shows one
            // Entry Error box and returns CANCEL.
            new InstallWorker(null).installFromFilePwd(file, "filepw");
            Ui.Expect(Ui.Press("OK"));
            Assert.AreEqual(TokenInstaller.installReturn.CANCEL, Numeric(record));
            Ui.Done();
            Assert.AreEqual("Entry Error", Ui.Titles[0]);

            string fromFile = CurrentToken.Instance.GetPasscode("", ref seconds);
            SecIDLib.SecIDAPI_TokenDelete(1);
            Ui.Expect(Ui.Press("OK"));
            // Line breaks in place of spaces are accepted; the installed token is named by its
            // serial and gives the code read from the file's token.
            Assert.AreEqual(TokenInstaller.installReturn.SUCCESS, Numeric(record.Replace(" ", "\r\n")));
            Ui.Done();
            Assert.AreEqual(CurrentToken.Instance.Serial, CurrentToken.Instance.Name);
            Assert.AreEqual(fromFile, CurrentToken.Instance.GetPasscode("", ref seconds));
        }

        private int seconds;

        [Test]
        public void NumericStringTypoAndPassword()
        {
            // -P gives a PIN token and -p sets the record's password; spaces are removed so the
            // record is one run of digits.
            string record = Numeric(Issue("n", "-P"), "-p numpw").Replace(" ", "");
            // Changes the eleventh digit by one modulo 10, e.g. 7 becomes 8 and 9 becomes 0, which
            // the install refuses as FAIL after one Entry Error box.
            string typo = record.Substring(0, 10) + ((record[10] - '0' + 1) % 10) + record.Substring(11);
            Ui.Expect(Ui.Press("OK"));
            Assert.AreEqual(TokenInstaller.installReturn.FAIL, Numeric(typo));
            Ui.Done();
            Assert.AreEqual("Entry Error", Ui.Titles[0]);

            // A wrong password is answered with OK on the error box and the prompt returns, so
            // Titles[1] is that box.
            Ui.Expect(Ui.Enter("passphraseBox", "wrong", "OK"), Ui.Press("OK"),
                      Ui.Enter("passphraseBox", "numpw", "OK"), Ui.Press("OK"));
            Assert.AreEqual(TokenInstaller.installReturn.SUCCESS, Numeric(record));
            Ui.Done();
            Assert.AreEqual("Password Error", Ui.Titles[1]);
            Assert.IsTrue(CurrentToken.Instance.HasPIN);
        }

        [Test]
        public void NumericStringBoundToAnotherDevice()
        {
            Ui.Expect(Ui.Press("OK"));
            // The inner call is StoreTest's Numeric, making a record for a token bound to another
            // device; installing it fails and leaves only the demo token.
            Assert.AreEqual(TokenInstaller.installReturn.FAIL, Numeric(Numeric(Issue("b", "-d OTHER"), "")));
            Ui.Done();
            Assert.AreEqual(1, new TokenWorker().getTknCount());
        }

        [Test]
        public void DownloadRedeemsEachCodeOnce()
        {
            // A random port from 20000 to 39999 makes a clash with another run less likely; the
            // https part uses the next port.
            int port = 20000 + new Random().Next(20000);
            string url = "http://127.0.0.1:" + port + "/ctkip";
            Process server = Process.Start("./lanvenex-issue", "serve " + port + " 1234567890");
            try
            {
                InstallWorker worker = new InstallWorker(null);
                int ret = SecIDLib.CTKIP_ERROR;
                // Retries every 100 ms, up to 50 times, until the freshly started server answers.
                for (int i = 0; i < 50 && ret != SecIDLib.OK; i++, Thread.Sleep(100))
                    ret = worker.ctkipInstall("1234567890", url);
                Assert.AreEqual(SecIDLib.OK, ret);
                StringAssert.StartsWith("Web", CurrentToken.Instance.Name);
                // An activation code works only once, and an unknown one fails too.
                Assert.AreEqual(SecIDLib.CTKIP_ERROR, worker.ctkipInstall("1234567890", url));
                Assert.AreEqual(SecIDLib.CTKIP_ERROR, worker.ctkipInstall("999", url));
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
            Assert.AreEqual(SecIDLib.CTKIP_ERROR, new InstallWorker(null).ctkipInstall("1234567890", url));

            // Over https the server's certificate must be trusted: a self-signed one is refused.
            string secure = "https://127.0.0.1:" + (port + 1) + "/ctkip";
            // Nothing listens on the https port yet, so this is a plain connection error.
            Assert.AreEqual(SecIDLib.CTKIP_ERROR, new InstallWorker(null).ctkipInstall("1", secure));
            string key = Path.Combine(dir, "key.pem"), certificate = Path.Combine(dir, "cert.pem");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -days 1 -keyout " + key + " -out " + certificate);
            server = Process.Start("openssl", "s_server -quiet -accept " + (port + 1) + " -cert " + certificate + " -key " + key);
            try
            {
                Ui.Expect(Ui.Press("OK"));
                int ret = SecIDLib.CTKIP_ERROR;
                // Loops until something other than a connection error comes back, then expects the
                // certificate refusal, whose one box Ui answers with OK.
                for (int i = 0; i < 50 && ret == SecIDLib.CTKIP_ERROR; i++, Thread.Sleep(100))
                    ret = new InstallWorker(null).ctkipInstall("1", secure);
                Assert.AreEqual(SecIDLib.CTKIP_ERROR_CERTAUTH, ret);
                Ui.Done();
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
            Assert.AreEqual(2, new TokenWorker().getTknCount());
        }
    }
}

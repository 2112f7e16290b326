/*
 * Tests how codes are computed and shown, how the PIN and token password change them, and how
 * tokens are listed, switched, renamed, deleted and protected. Expected tokencodes come from
 * StoreTest.Totp over the installed seed, and screens are driven by Ui answers or by calling their
 * private handlers directly.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using SecIDWrapper;

namespace UiSmartphone.Tests
{
    [TestFixture]
    public class CodeTests : StoreTest
    {
        /// <summary>
        /// Receives the seconds value that GetPasscode returns by reference.
        /// </summary>
        private int seconds;

        [Test]
        public void CodeIsTheTotpOfTheSeed()
        {
            Install(Issue("alice", ""));
            new ShowPasscode().Dispose();
            long step = Step();
            string code = CurrentToken.Instance.GetPasscode("", ref seconds);
            // If the minute changed between reading the step and the code, and the code does not
            // match the old step, the new step is used: a step read at 59.9 s and a code read at
            // 60.1 s belong to different minutes.
            if (Step() != step && code != Totp(CurrentToken.Instance.Serial, step))
                step = Step();
            Assert.AreEqual(Totp(CurrentToken.Instance.Serial, step), code);
            Assert.That(seconds, Is.InRange(0, 59));
        }

        [Test]
        public void CountdownBarPaintsItsShare()
        {
            ShowPasscode code = new ShowPasscode();
            CustomProgressBar bar = (CustomProgressBar)Field(code, "countdownBar");
            bar.Value = 30;
            Bitmap shown = new Bitmap(bar.Width, bar.Height);
            bar.DrawToBitmap(shown, new Rectangle(Point.Empty, bar.Size));
            // 30 of 59 seconds fill the left half of the track.
            Assert.AreEqual(SystemColors.Highlight.ToArgb(), shown.GetPixel(20, 10).ToArgb());
            // The pixel near the right end keeps the track colour.
            Assert.AreEqual(SystemColors.Control.ToArgb(), shown.GetPixel(bar.Width - 20, 10).ToArgb());
            code.Dispose();
        }

        /// <summary>
        /// The timeout ends the test if the dialog never closes on the unreadable store.
        /// </summary>
        [Test, Timeout(20000)]
        public void CodeScreenWithoutTokensCloses()
        {
            File.WriteAllText(Path.Combine(dir, "store"), "not a store\n");
            ShowPasscode code = new ShowPasscode();
            State.Instance.CurrentForm = new Form();
            Assert.AreEqual(DialogResult.Abort, code.ShowDialog());
        }

        [Test]
        public void PinIsAddedIntoTheCode()
        {
            // -P -6 gives a PIN token with a six-digit code, which the expected value below is
            // built from.
            Install(Issue("pin", "-P -6"));
            Assert.IsTrue(CurrentToken.Instance.HasPIN);
            GetPin screen = new GetPin(null);
            // Three digits fail PinValidate, whose error box Ui answers with OK; four digits pass
            // without a box.
            Ui.Expect(Ui.Press("OK"));
            ((TextBox)Field(screen, "pinBox")).Text = "123";
            Assert.IsFalse(screen.PinValidate());
            Ui.Done();
            ((TextBox)Field(screen, "pinBox")).Text = "1234";
            Assert.IsTrue(screen.PinValidate());

            long step = Step();
            // A PIN of 0000 leaves the tokencode unchanged.
            string tokencode = CurrentToken.Instance.GetPasscode("0000", ref seconds);
            string passcode = CurrentToken.Instance.GetPasscode("1234", ref seconds);
            Assert.AreEqual(Totp(CurrentToken.Instance.Serial, step), tokencode);
            string expected = tokencode.Substring(0, 2);
            // The PIN's digits are added to the last four code digits modulo 10: tokencode 123456
            // with PIN 1234 gives 12 followed by 4, 6, 8 and 0, that is 124680.
            for (int i = 0; i < 4; i++)
                expected += (char)('0' + (tokencode[2 + i] - '0' + 1 + i) % 10);
            Assert.AreEqual(expected, passcode);
        }

        [Test]
        public void CancelledInstallKeepsThePinInTheCode()
        {
            Install(Issue("pin", "-P"));
            ShowPasscode code = new ShowPasscode();
            State.Instance.CurrentForm = new Form();
            // Showing the code screen for a PIN token opens the PIN screen, answered with 1234.
            Ui.Expect(Ui.Enter("pinBox", "1234", "OK"));
            code.Show();
            Ui.Done();
            // The install screen is cancelled before the code is generated again.
            Ui.Expect(Ui.Press("Cancel"));
            Call(code, "installTknItem_Click", null, EventArgs.Empty);
            Ui.Done();
            ((Timer)Field(code, "countdownTimer")).Enabled = false;
            // The countdown timer was stopped just before, so no tick redraws the label while it
            // is read.
            Call(code, "GenerateCurrentPasscode");
            string shown = ((Label)Field(code, "codeLabel")).Text.Replace(" ", "");
            Assert.AreEqual(CurrentToken.Instance.GetPasscode("1234", ref seconds), shown);
            code.Close();
        }

        [Test]
        public void PinScreenHandsOverToManagement()
        {
            Install(Issue("pin", "-P"));
            ShowPasscode code = new ShowPasscode();
            State.Instance.CurrentForm = code;
            Ui.Expect(Ui.Press("Manage Tokens..."));
            // Manage Tokens on the PIN screen hands over to Management, and the code screen then
            // closes with OK.
            Assert.AreEqual(DialogResult.OK, code.ShowDialog());
            Ui.Done();
            // The first form answered is the PIN screen, recognised by the title GetPin sets.
            Assert.AreEqual("LanveNex", Ui.Titles[0]);
            Assert.IsInstanceOf(typeof(Management), State.Instance.CurrentForm);
        }

        [Test]
        public void TokenPasswordGuardsTheCode()
        {
            Install(Issue("guarded", ""));
            // Token 1 is the installed one; index 0 holds the demo token.
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenSetPassphrase(1, "", "pass1"));
            CurrentToken token = CurrentToken.Instance;
            Assert.IsTrue(token.HasPassword);
            Assert.IsFalse(token.PasswordValid);
            // Until the password is validated, GetPasscode returns an empty string.
            Assert.AreEqual("", token.GetPasscode("", ref seconds));

            Ui.Expect(Ui.Press("OK"), Ui.Press("OK"));
            // Each refused password shows one Error box.
            Assert.IsFalse(GetPassword.ValidatePwd("bad!"));
            Assert.IsFalse(GetPassword.ValidatePwd("wrong"));
            Ui.Done();
            Assert.AreEqual(new string[] { "Error", "Error" }, Ui.Titles.ToArray());
            Assert.IsTrue(GetPassword.ValidatePwd("pass1"));
            // After the right password the code is 8 digits long.
            Assert.AreEqual(8, CurrentToken.Instance.GetPasscode("", ref seconds).Length);
        }

        [Test]
        public void TokenChangeClosesPasswordAndPinScreensOnce()
        {
            Install(Issue("first", ""));
            Install(Issue("second", ""));
            // The second token is active after installing, so choosing first is a change; the next
            // screen chooses second, switching back.
            Ui.Expect(Ui.Press("first"));
            Assert.AreEqual(DialogResult.No, new GetPassword(null).ShowDialog());
            Ui.Done();
            // A closed screen no longer listens for token changes.
            Assert.IsNull(Field(CurrentToken.Instance, "tokenChanged"));
            Ui.Expect(Ui.Press("second"));
            Assert.AreEqual(DialogResult.No, new GetPin(null).ShowDialog());
            Ui.Done();
            Assert.IsNull(Field(CurrentToken.Instance, "tokenChanged"));
        }
    }

    [TestFixture]
    public class ManageTests : StoreTest
    {
        [Test]
        public void DemoTokenStandsAloneInTheList()
        {
            TokenWorker worker = new TokenWorker();
            // An empty store already holds the demo token at index 0; unknown names give -1.
            Assert.AreEqual(1, worker.getTknCount());
            Assert.AreEqual(new string[] { "demo" }, worker.getTknNameList().ToArray());
            Assert.AreEqual(0, worker.getTokenIndex("demo"));
            Assert.AreEqual(-1, worker.getTokenIndex("nobody"));
            int seconds = 0;
            long step = Step();
            CurrentToken.Instance.changeToken(0);
            Assert.AreEqual(Totp(CurrentToken.Instance.Serial, step), CurrentToken.Instance.GetPasscode("", ref seconds));
        }

        [Test]
        public void TokensMenuSwitchesTheActiveToken()
        {
            Install(Issue("first", ""));
            Install(Issue("second", ""));
            MenuItem tokens = new TokenMenuFactory().getTknMenu();
            // With tokens installed the menu lists only them, so item i stands for token i + 1 and
            // the demo token has no item.
            Assert.AreEqual(2, tokens.MenuItems.Count);
            Assert.IsFalse(tokens.MenuItems[0].Checked);
            Assert.IsTrue(tokens.MenuItems[1].Checked);

            bool changed = false;
            // This handler is not removed here; NewStore's ResetEvent clears it before the next
            // test.
            CurrentToken.Instance.TokenChange += delegate(object sender) { changed = true; };
            tokens.MenuItems[0].PerformClick();
            Assert.IsTrue(changed);
            Assert.AreEqual(1, new TokenWorker().getActiveTokenIndex());
            Assert.AreEqual("first", CurrentToken.Instance.Name);
        }

        [Test]
        public void RenameRefusesNamesInUse()
        {
            Install(Issue("first", ""));
            Install(Issue("second", ""));
            Assert.AreEqual(SecIDLib.ERR_DUPLICATE_NICKNAME, SecIDLib.SecIDAPI_TokenSetName(1, "second"));
            Assert.AreEqual(SecIDLib.ERR_INVALID_ARGS, SecIDLib.SecIDAPI_TokenSetName(1, ""));
            // Sixteen characters are refused like an empty name.
            Assert.AreEqual(SecIDLib.ERR_INVALID_ARGS, SecIDLib.SecIDAPI_TokenSetName(1, "sixteen letters!"));
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenSetName(1, "renamed"));
            Assert.AreEqual(1, new TokenWorker().getTokenIndex("renamed"));
        }

        [Test]
        public void DeleteMovesTheLaterTokensDown()
        {
            Install(Issue("first", ""));
            Install(Issue("second", ""));
            Install(Issue("third", ""));
            // Index 0, the demo token, cannot be deleted.
            Assert.AreEqual(SecIDLib.ERR_INVALID_ARGS, SecIDLib.SecIDAPI_TokenDelete(0));
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenDelete(1));
            TokenWorker worker = new TokenWorker();
            // Deleting token 1 moves second and third down to 1 and 2; the active third follows to
            // index 2.
            Assert.AreEqual(new string[] { "second", "third" }, worker.getTknNameList().ToArray());
            Assert.AreEqual(2, worker.getActiveTokenIndex());
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenDelete(2));
            // Deleting the active token makes index 0 active, and index 2 no longer exists.
            Assert.AreEqual(0, worker.getActiveTokenIndex());
            Assert.AreEqual(SecIDLib.ERR_INDEX_OUT_OF_RANGE, SecIDLib.SecIDAPI_SetActiveToken(2));
        }

        [Test]
        public void TokenPasswordIsSetChangedAndRemoved()
        {
            Install(Issue("t", ""));
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenSetPassphrase(1, "", "one"));
            // Changing the password needs the current one; a wrong one gives ERR_DECRYPT.
            Assert.AreEqual(SecIDLib.ERR_DECRYPT, SecIDLib.SecIDAPI_TokenSetPassphrase(1, "wrong", "two"));
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenSetPassphrase(1, "one", "two"));
            Assert.IsFalse(CurrentToken.Instance.TestPassphrase("one"));
            Assert.IsTrue(CurrentToken.Instance.TestPassphrase("two"));
            // An empty new password removes the password.
            Assert.AreEqual(SecIDLib.OK, SecIDLib.SecIDAPI_TokenSetPassphrase(1, "two", ""));
            Assert.IsFalse(CurrentToken.Instance.HasPassword);
        }

        [Test]
        public void ManagementSelectsTheActiveRow()
        {
            Install(Issue("first", ""));
            Install(Issue("second", ""));
            Management screen = new Management();
            ListView list = (ListView)Field(screen, "tokenListBox");
            // The list holds the installed tokens; the active second one is the selected row.
            Assert.IsFalse(list.Items[0].Selected);
            Assert.IsTrue(list.Items[1].Selected);
            screen.Dispose();
        }
    }
}

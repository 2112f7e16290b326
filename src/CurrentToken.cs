/*
 * Keeps one cached view of the token the native library reports as active: its index, name and
 * serial, whether it needs a PIN or passphrase, and the last passphrase that tested good. Every
 * read of Instance re-queries the library. changeToken switches the active token, re-reads its
 * details, clears the PIN and raises TokenChange so subscribers can refresh. Passcodes are then
 * generated from the cached index and passphrase plus a PIN supplied by the caller.
 */
using System;
using System.Text;
using UiSmartphone;
using System.Runtime.CompilerServices;


namespace UiSmartphone
{
    class CurrentToken
    {
        private string name, serial;
        private int index;
        private bool hasPassword;
        private bool hasPIN;
        private string PIN;
        private bool passwordValid;
        private string password;

        private static readonly CurrentToken instance = new CurrentToken();
        private ActiveTokenChangedHandler tokenChanged;
        /// <summary>
        /// Add and remove lock on the instance so subscriptions from different threads do not race
        /// on the delegate; ResetEvent drops every handler at once.
        /// </summary>
        public event ActiveTokenChangedHandler TokenChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { tokenChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { tokenChanged -= value; }
        }
        private CurrentToken()
        {
            RefreshInfo();
            PIN = "";
        }

        public int Index
        {
            get { return this.index; }

        }

        public string Serial
        {
            get { return this.serial; }

        }

        public string Name
        {
            get { return this.name; }

        }
        public bool PasswordValid
        {
            get { return this.passwordValid; }
            set { this.passwordValid = value; }

        }

        public bool HasPassword
        {
            get { return this.hasPassword; }
        }
        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        public bool HasPIN
        {
            get { return this.hasPIN; }
        }
        public string Pin
        {
            get { return this.PIN; }
            set { this.PIN = value; }
        }
        public void ResetEvent()
        {
            tokenChanged = null;
        }
        protected virtual void OnTokenChange()
        {
            if (tokenChanged != null)
                tokenChanged(this);
        }

        private void RefreshInfo()
        {
            StringBuilder tokenName = new StringBuilder();
            StringBuilder tokenSerial = new StringBuilder();
            int attributes = 0;

            // On a failed status the method returns early, so every field keeps its previous value
            // and the earlier token stays visible.
            int retVal = SecIDWrapper.SecIDLib.SecIDAPI_GetActiveToken(ref index);
            if (retVal != SecIDWrapper.SecIDLib.OK)
                return;
            retVal = SecIDWrapper.SecIDLib.SecIDAPI_TokenGetInfo(index, tokenName, tokenSerial, ref attributes);
            if (retVal != SecIDWrapper.SecIDLib.OK)
                return;
            name = tokenName.ToString();
            serial = tokenSerial.ToString();
            this.hasPIN = false;
            this.hasPassword = false;
            // Only the lowest bit of the attribute word marks a PIN: attributes 3 sets hasPIN,
            // while attributes 2 leaves it false.
            if (attributes % 2 != 0)
                this.hasPIN = true;
            ResolvePasswordStatus();
        }

        internal static CurrentToken Instance
        {
            get 
            {
                // Each access refreshes from the library, so a token switched elsewhere is picked
                // up, at the cost of native calls on every read.
                instance.RefreshInfo();
                return instance; 
            }

        }
        internal void changeToken(string name)
        {
            TokenWorker currentTokens = new TokenWorker();
            int currentIndex = currentTokens.getTokenIndex(name);
            // Only indexes above zero cause a switch; any other result from getTokenIndex leaves
            // the active token unchanged and raises no event.
            if (currentIndex > 0)
            {
                changeToken(currentIndex);
            }

        }
        internal void changeToken(int newIndex)
        {
            int retVal = SecIDWrapper.SecIDLib.SecIDAPI_SetActiveToken(newIndex);
            if (retVal != SecIDWrapper.SecIDLib.OK)
                return;
            RefreshInfo();
            this.PIN = "";
            OnTokenChange();
        }
        private void ResolvePasswordStatus()
        {
            // A passing empty passphrase means the token has no passphrase. Otherwise the stored
            // passphrase is retried below, so one accepted earlier stays valid across refreshes: a
            // stored "abc" that still passes sets passwordValid back to true.
            int retVal = SecIDWrapper.SecIDLib.SecIDAPI_TestPassphrase(index, "");
            if (retVal != SecIDWrapper.SecIDLib.OK)
            {
                hasPassword = true;
                passwordValid = false;

            }
            else
            {
                passwordValid = true;
                password = "";
            }
            TestPassphrase(password);

        }
        internal bool TestPassphrase(string attemptPassword)
        {
            int retVal = SecIDWrapper.SecIDLib.SecIDAPI_TestPassphrase(index, attemptPassword);
            if (retVal == SecIDWrapper.SecIDLib.OK)
            {
                this.password = attemptPassword;
                passwordValid = true;
                return true;
            }
            passwordValid = false;
            return false;

        }
        /// <summary>
        /// Uses the cached index and passphrase with the given PIN. seconds is passed by reference
        /// for the library to update, and any failing status yields an empty string rather than an
        /// exception.
        /// </summary>
        internal string GetPasscode(string PIN, ref int seconds)
        {
            StringBuilder passcode = new StringBuilder("passcode");
            int retVal = SecIDWrapper.SecIDLib.SecIDAPI_GetPasscode(index, password, 0, PIN,
                    passcode, ref seconds);
            if (retVal != SecIDWrapper.SecIDLib.OK)
                return "";
            return passcode.ToString();
        }
    }
}

using System;
using System.Windows.Forms;

namespace UiSmartphone
{
    /// <summary>
    /// Builds the "Tokens" submenu: one item per token name, the active token checked. Choosing
    /// an item makes that token active, which raises CurrentToken's TokenChange.
    /// </summary>
    class TokenMenuFactory
    {
        internal MenuItem getTknMenu()
        {
            TokenWorker worker = new TokenWorker();
            string activeName = CurrentToken.Instance.Name;
            MenuItem tokensItem = new MenuItem();
            tokensItem.Text = "Tokens";
            foreach (string name in worker.getTknNameList())
            {
                MenuItem tokenItem = new MenuItem();
                tokenItem.Text = name;
                tokenItem.Checked = (name == activeName);
                tokenItem.Click += new EventHandler(tokenItem_Click);
                tokensItem.MenuItems.Add(tokenItem);
            }
            return tokensItem;
        }

        private void tokenItem_Click(object sender, EventArgs e)
        {
            CurrentToken.Instance.changeToken(((MenuItem)sender).Text);
        }
    }
}

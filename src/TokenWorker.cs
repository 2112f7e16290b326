using System.Collections;
using System.Text;
using SecIDWrapper;

namespace UiSmartphone
{
    /// <summary>
    /// Reads the token list from the library. Index 0 is the demo token; installed tokens take
    /// indexes 1..N.
    /// </summary>
    class TokenWorker
    {
        /// <summary>
        /// Every token that the library holds, the demo token included.
        /// </summary>
        internal int getTknCount()
        {
            int count = 0;
            while (getTknName(count) != null)
            {
                count++;
            }
            return count;
        }

        internal int getActiveTokenIndex()
        {
            int index = 0;
            SecIDLib.SecIDAPI_GetActiveToken(ref index);
            return index;
        }

        /// <summary>
        /// The index of the token of that name, or -1 when no token has it.
        /// </summary>
        internal int getTokenIndex(string name)
        {
            int count = getTknCount();
            for (int i = 0; i < count; i++)
            {
                if (getTknName(i) == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The installed tokens' names in index order, or the demo token's name alone when none
        /// is installed.
        /// </summary>
        internal ArrayList getTknNameList()
        {
            ArrayList names = new ArrayList();
            int count = getTknCount();
            for (int i = 1; i < count; i++)
            {
                names.Add(getTknName(i));
            }
            if (names.Count == 0 && count > 0)
            {
                names.Add(getTknName(0));
            }
            return names;
        }

        private string getTknName(int index)
        {
            StringBuilder name = new StringBuilder();
            StringBuilder serial = new StringBuilder();
            int flags = 0;
            if (SecIDLib.SecIDAPI_TokenGetInfo(index, name, serial, ref flags) != SecIDLib.OK)
            {
                return null;
            }
            return name.ToString();
        }
    }
}

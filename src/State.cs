using System.Windows.Forms;

namespace UiSmartphone
{
    /// <summary>
    /// Holds the form that InitialHiddenForm.StateLoop shows next; each screen hands over by
    /// setting CurrentForm before it closes.
    /// </summary>
    internal class State
    {
        private static readonly State instance = new State();
        private Form currentForm;

        private State() { }

        internal static State Instance
        {
            get { return instance; }
        }

        internal Form CurrentForm
        {
            get { return currentForm; }
            set { currentForm = value; }
        }
    }
}

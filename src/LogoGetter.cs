using System.Drawing;

namespace UiSmartphone
{
    /// <summary>
    /// Loads the logo image from the resources once and shares it between the screens.
    /// </summary>
    internal class LogoGetter
    {
        private static readonly LogoGetter instance = new LogoGetter();
        private Bitmap logo;

        private LogoGetter()
        {
            logo = Properties.Resources.logo;
        }

        internal static LogoGetter Instance
        {
            get { return instance; }
        }

        internal Bitmap Logo
        {
            get { return logo; }
        }
    }
}

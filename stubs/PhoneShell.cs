// Stand-in for Microsoft.Phone.Shell (the Windows Phone application host).
// It is a plain stand-in: the program always counts as a fresh launch.
// Only the members the game calls are here.

namespace Microsoft.Phone.Shell
{
    public enum StartupMode
    {
        Launch,
    }

    public class PhoneApplicationService
    {
        private static readonly PhoneApplicationService _current = new PhoneApplicationService();

        private PhoneApplicationService()
        {
        }

        public static PhoneApplicationService Current
        {
            get { return _current; }
        }

        /// <summary>Always Launch: a fresh start, never a return from the background.</summary>
        public StartupMode StartupMode
        {
            get { return StartupMode.Launch; }
        }
    }
}

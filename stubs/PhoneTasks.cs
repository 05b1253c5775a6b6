// Stand-in for Microsoft.Phone.Tasks (Windows Phone launchers that open the phone's app store).
// It is a plain stand-in: Show() only records the request and opens nothing.
// Only the members the game calls are here.

using System.Threading;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications,
    }

    public class MarketplaceDetailTask
    {
        private static int _showCount;

        public MarketplaceContentType ContentType { get; set; }

        /// <summary>How many times Show was called in this run.</summary>
        public static int ShowCount
        {
            get { return Volatile.Read(ref _showCount); }
        }

        /// <summary>Records the request; opens nothing.</summary>
        public void Show()
        {
            Interlocked.Increment(ref _showCount);
        }
    }
}

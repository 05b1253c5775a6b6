// Stand-in for Microsoft.Phone.Tasks (Windows Phone launchers that open the phone's app store).
// It is a plain stand-in: Show() opens nothing.
// Only the members the game calls are here.

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications,
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }

        /// <summary>Opens nothing.</summary>
        public void Show()
        {
        }
    }
}

/*
 * Names where an ad can be shown: banner positions, and full-screen ads at launch or on
 * transition.
 */
namespace WP7XNASDK
{
    public enum AdPlacement
    {
        Default,
        BannerAdTop,
        BannerAdBottom,
        BannerAdCustom,
        BannerAdRectangle,
        FullScreenAdLaunch,
        FullScreenAdTransition
    }
}

/*
 * Holds fixed branding values: the app name and icon, image name prefixes, and resource ids for
 * splash and background images, with separate phone and tablet variants.
 */
namespace MobileClient.Android
{
    static class BrandingManager
    {
        public const string FallbackImagePrefix = "default_";
        public const string ApplicationName = "Mobile Pro 2018";
        public const string ApplicationIcon = "@drawable/icon_telsabex";
        public const string HockeyAppId = "YOUR_HOCKEYAPP_APP_ID";

        public const int SplashImagePhone = 2131099883;
        public const int SplashImageTabletPortrait = 2131099886;
        public const int SplashImageTabletLandscape = 2131099885;

        public const string ImagePrefix = "telsabex_";
        public const int ImageBackgroundPhone = 2131099774;
        public const int ImageBackgroundTablet = 2131099773;
    }
}

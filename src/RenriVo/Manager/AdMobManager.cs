namespace RenriVo.Manager
{
    /// <summary>
    /// Stand-in of the ad service (banner and interstitial ads). It shows no ad: banner requests
    /// and hides do nothing and no interstitial is ever available.
    /// </summary>
    public class AdMobManager
    {
        /// <summary>
        /// Where a banner is asked for; COUNT stands for every banner, as in HideBanner(COUNT).
        /// </summary>
        public enum BannerType
        {
            QUIT_GAME,
            WHERE_ARE_YOU,
            BATTLE_WIN,
            COUNT,
        }

        public enum InterstitialType
        {
            GOLDTREE_OBSTACLE,
        }

        private static AdMobManager _instance = new AdMobManager();

        public static AdMobManager instance
        {
            get { return _instance; }
        }

        public void Init(bool useBanner, bool useInterstitial, bool useVideo)
        {
        }

        public void RequestBanner(BannerType bannerType)
        {
        }

        public void HideBanner(BannerType bannerType)
        {
        }

        public bool IsInterstitialAdAvailable(InterstitialType interstitialType)
        {
            return false;
        }

        public void ShowInterstitial(InterstitialType interstitialType)
        {
        }
    }
}

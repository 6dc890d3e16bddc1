// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready, so none gets in the way.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static void Initialize(string appId) { }
        public static bool isReady() { return false; }
        public static void Show() { }
    }
}

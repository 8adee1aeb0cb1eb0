// Stand-in for Unity's Screen: a 1920x1080 screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}

// Stand-in for Unity's immediate-mode GUI: OnGUI code compiles, nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Box(Rect position, string text) { }
    }
}

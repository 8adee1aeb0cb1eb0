// Stand-in for the ColorHSV plug-in class: H in degrees 0..360 (-1 for a grey, where max == min), S and V on 0..255.
using UnityEngine;

public class ColorHSV
{
    public float H, S, V;

    public ColorHSV(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;
        V = max * 255f;
        S = max > 0 ? delta / max * 255f : 0;
        if (delta <= 0) { H = -1; return; }
        if (color.r == max) H = (color.g - color.b) / delta;
        else if (color.g == max) H = 2 + (color.b - color.r) / delta;
        else H = 4 + (color.r - color.g) / delta;
        H *= 60;
        if (H < 0) H += 360;
    }
}

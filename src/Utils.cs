using UnityEngine;

public static class Utils {
    /// <summary>
    /// Normalises v in place and returns its former length; a zero vector stays zero.
    /// </summary>
    public static float NormalizeMag(ref Vector2 v) {
        float mag = v.magnitude;
        if (mag > 0.0f) {
            v = v / mag;
        }
        return mag;
    }

    public static Color WithAlpha(this Color color, float alpha) {
        color.a = alpha;
        return color;
    }
}

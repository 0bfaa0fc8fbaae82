/*
 * Easing curves that map a progress ratio, nominally 0 to 1, to an eased ratio. Each curve gives 0
 * at 0 and about 1 at 1, but several pass outside that range on the way, so callers should lerp
 * unclamped.
 */
using UnityEngine;

public static class EasingFunctions {
    /// <summary>
    /// Dips below zero before rising: at 0.3 it gives about -0.154, and at 1 it gives -8 + 10 + 2 -
    /// 3 = 1.
    /// </summary>
    public static float BackInCubic(float ratio) {
        return -8f * Mathf.Pow(ratio, 5f) + 10f * Mathf.Pow(ratio, 4f) + 2f * Mathf.Pow(ratio, 3f) - 3f * Mathf.Pow(ratio, 2f);
    }

    public static float BackOutCubic(float ratio) {
        // Overshoots past 1 and settles back: at 0.5 it gives about 1.07, and at 1 the
        // coefficients sum to exactly 1.
        return -5.75f * Mathf.Pow(ratio, 5f) + 23f * Mathf.Pow(ratio, 4f) 
            - 30.5f * Mathf.Pow(ratio, 3f) + 14f * Mathf.Pow(ratio, 2f) + 0.25f * ratio;
    }

    public static float OutCubic(float ratio) {
        // Expands to 1 - (1 - ratio)^3, so it starts fast and ends with zero slope.
        return Mathf.Pow(ratio, 3f) - 3f * Mathf.Pow(ratio, 2f) + 3f * ratio;
    }

    public static float InCubic(float ratio) {
        return Mathf.Pow(ratio, 3f);
    }

    public static float OutElastic(float ratio) {
        float period = 0.3f;
        // At 0 the sine term is sin(-π/2), so the result is 0. The 2^(-10·ratio) factor damps the
        // oscillation so it ends within about 0.0005 of 1.
        return Mathf.Pow(2, -10f * ratio) * Mathf.Sin((ratio - period / 4f) * 2f * Mathf.PI / period) + 1f;
    }

    // from black to black
    public static float DynamicRatio(float ratio) {
        return Mathf.Pow(ratio, 2f) * 3f - Mathf.Pow(ratio, 3f) * 2f;
    }

    // from black to transparent
    public static float FadingRatio(float ratio) {
        return Mathf.Sqrt(ratio);
    }
}

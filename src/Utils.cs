/*
 * Helpers for colors from hex strings, time strings and timestamps, unclamped lerps and easing
 * curves, several of which match curves in EasingFunctions.
 */
using UnityEngine;
using System;

public static class Utils {




    /// <summary>
    /// Reads the first six characters as RRGGBB with full alpha, so "FF8000" gives (255, 128, 0,
    /// 255). A leading "#" or fewer than six characters makes the parse throw.
    /// </summary>
    public static Color HexToColor(string hex) {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }

    public static string GetTimeString(float time)
    {
        // For example, 125.7 gives 5 seconds and 2 minutes, formatted as "02:05". Minutes above 99
        // show three digits.
        int seconds = Mathf.FloorToInt(time % 60);
        string secondsStr = seconds.ToString();
        if (secondsStr.Length < 2) secondsStr = "0" + secondsStr;

        int minutes = Mathf.FloorToInt(time / 60);
        string minutesStr = minutes.ToString();
        if (minutesStr.Length < 2) minutesStr = "0" + minutesStr;

        return minutesStr + ":" + secondsStr;
    }

    public static double GetTime() {
        // DateTime ticks are 100 ns units, so dividing by 10^7 gives local time in seconds since
        // the DateTime epoch, rounded to a whole second.
        return Math.Round((DateTime.Now.Ticks / Math.Pow(10, 7)));
    }

    public static double StringToTime(string timeString) {
        double time;
        // Text that cannot be parsed counts as time 0.
        if (double.TryParse(timeString, out time))
            return time;
        else
            return 0;
    }

    public static float FloatBoundlessLerp(float from, float to, float ratio) { 
        // No clamping: going from 0 to 10 at ratio 1.5 gives 15.
        return (to - from) * ratio + from;
    }

    public static Vector2 Vector2BoundlessLerp(Vector2 from, Vector2 to, float ratio) {
        return (to - from) * ratio + from;
    }

	public static Vector3 Vector3BoundlessLerp(Vector3 from, Vector3 to, float ratio) {
		return (to - from) * ratio + from;
	}

    public static float EaseOutCubic(float ratio) {
        // Same polynomial as EasingFunctions.BackInCubic.
        return -8f * Mathf.Pow(ratio, 5f) + 10f * Mathf.Pow(ratio, 4f) + 2f * Mathf.Pow(ratio, 3f) - 3f * Mathf.Pow(ratio, 2f);
    }

    public static float EaseInCubic(float ratio) {
        // Same polynomial as EasingFunctions.BackOutCubic.
        return -5.75f * Mathf.Pow(ratio, 5f) + 23f * Mathf.Pow(ratio, 4f) - 30.5f * Mathf.Pow(ratio, 3f) + 14f * Mathf.Pow(ratio, 2f) + 0.25f * ratio;
    }

    public static float EaseElastic(float ratio) {
        float period = 0.3f;
        return Mathf.Pow(2, -10f * ratio) * Mathf.Sin((ratio - period / 4f) * 2f * Mathf.PI / period) + 1f;
    }

    public static float PingPongRatio(float ratio, float overkill = 0.1f) {
        // Reaches 1 at ratio 1 (14.72 - 27.39 + 13.67) and overshoots in between, giving about
        // 1.11 at 0.5.
        return 14.72f * Mathf.Pow(ratio, 2f) - 27.39f * Mathf.Pow(ratio, 3f) + 13.67f * Mathf.Pow(ratio, 4f);
    }

    public static float RubberRatio(float ratio, float overkill = 0.1f) {
        float start = 0.8f;
        float stop = 1f + overkill;//must be greater than 1

        Debug.Log("MF " + stop / Mathf.Pow(start, 2f));
        // k and k1 sum to 1, so the curve ends at 1, and k is chosen so the value at ratio start
        // equals stop. With overkill 0.1, k is about -3.59 and k1 about 4.59, so ratio 0.8 gives
        // 1.1.
        float k = (stop / Mathf.Pow(start, 2f) - 1) / (start - 1);
        float k1 = 1 - k;

        return Mathf.Pow(ratio, 2f) * k1 + Mathf.Pow(ratio, 3f) * k;
    }

    //from black to black
    public static float DynamicRatio(float ratio) {
        // Smoothstep: 0.5 maps to 0.5, and the slope is zero at both ends.
        return Mathf.Pow(ratio, 2f) * 3f - Mathf.Pow(ratio, 3f) * 2f;
    }


    //from black to transparent
    public static float FadingRatio(float ratio) {
        // The square root rises fast and then slows, so 0.25 maps to 0.5.
        return Mathf.Sqrt(ratio);
    }
}

/*
 * Coroutine tweens that drive the positions, rotations, sizes, scales or colors of several targets
 * together, from a start value to a target value over a duration measured with Time.time. Every
 * overload runs the same loop: divide elapsed time by the duration, pass the result through the
 * optional easing, lerp unclamped so overshooting curves can pass the endpoints, write the value
 * to every target and yield a frame. Once time has elapsed, each overload snaps all targets to the
 * exact target value. They do nothing until started with StartCoroutine. A time of zero or less
 * skips the loop and sets the final value at once.
 */
using UnityEngine;
using System.Collections;


public static class GameUtils {

    /// <summary>
    /// localSpace chooses localPosition over world position for every target. All targets get the
    /// same value, so they end up together whatever their own earlier positions.
    /// </summary>
    public static IEnumerator Move(Transform[] targets, Vector3 startPosition, Vector3 targetPosition, float time, 
        bool localSpace, System.Func<float, float> easing) {
        // Time.time is scaled game time, so setting timeScale to zero also stalls the tween.
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            // A null easing means linear progress. For example, with time 0.5 and 0.2 s elapsed,
            // the ratio is 0.4, used as is or fed to the easing curve.
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            // Unclamped, so a back curve giving 1.07 places the targets slightly past
            // targetPosition before they settle.
            Vector3 position = Vector3.LerpUnclamped(startPosition, targetPosition, ratio);
            foreach (var target in targets)
            {
                if (localSpace)
                {
                    target.localPosition = position;
                }
                else
                {
                    target.position = position;
                }
            }
            // Elapsed time is read after the yield, so the first frame shows the eased value at
            // ratio 0 and the last loop frame usually stops short of the end.
            yield return null;
            delta = Time.time - startTime;
        }

        // Snapping here makes the end state exact even when the last frame landed before time ran
        // out or the easing does not end exactly at 1.
        foreach (var target in targets)
        {
            if (localSpace)
            {
                target.localPosition = targetPosition;
            }
            else
            {
                target.position = targetPosition;
            }
        }
    }

    /// <summary>
    /// Moves UI elements through anchoredPosition, which is relative to their anchors rather than a
    /// world position.
    /// </summary>
    public static IEnumerator Move(RectTransform[] targets, Vector2 startPosition, Vector2 targetPosition, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Vector2 position = Vector2.LerpUnclamped(startPosition, targetPosition, ratio);
            foreach (RectTransform target in targets)
                target.anchoredPosition = position;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (RectTransform target in targets)
            target.anchoredPosition = targetPosition;
    }

    /// <summary>
    /// Always writes localRotation, so both rotations are relative to each target's parent.
    /// </summary>
    public static IEnumerator Rotate(Transform[] targets, Quaternion startRotation, Quaternion targetRotation, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;

        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            // With an overshooting easing, the rotation swings past targetRotation before the
            // final snap.
            Quaternion rotation = Quaternion.LerpUnclamped(startRotation, targetRotation, ratio);
            foreach (Transform target in targets)
                target.localRotation = rotation;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (Transform target in targets)
            target.localRotation = targetRotation;
    }

    /// <summary>
    /// Changes sizeDelta, the size relative to the anchors, rather than the scale.
    /// </summary>
    public static IEnumerator Scale(RectTransform[] targets, Vector2 startSize, Vector2 targetSize, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Vector2 size = Vector2.LerpUnclamped(startSize, targetSize, ratio);
            foreach (RectTransform target in targets)
                target.sizeDelta = size;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (RectTransform target in targets)
            target.sizeDelta = targetSize;
    }

    /// <summary>
    /// Writes localScale, so each target's children scale along with it.
    /// </summary>
    public static IEnumerator Scale(Transform[] targets, Vector3 startSize, Vector3 targetSize, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Vector3 size = Vector3.LerpUnclamped(startSize, targetSize, ratio);
            foreach (Transform target in targets)
                target.localScale = size;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (Transform target in targets)
            target.localScale = targetSize;
    }

    /// <summary>
    /// The color lerp works per channel including alpha, so a change between colors with different
    /// alpha also fades opacity.
    /// </summary>
    public static IEnumerator ChangeColor(SpriteRenderer[] targets, Color startColor, Color targetColor, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Color color = Color.LerpUnclamped(startColor, targetColor, ratio);
            foreach (SpriteRenderer target in targets)
                target.color = color;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (SpriteRenderer target in targets)
            target.color = targetColor;
    }

    /// <summary>
    /// Runs the same timed loop for UI Text colors.
    /// </summary>
    public static IEnumerator ChangeColor(UnityEngine.UI.Text[] targets, Color startColor, Color targetColor, float time, System.Func<float, float> easing) {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time) {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Color color = Color.LerpUnclamped(startColor, targetColor, ratio);
            foreach (var target in targets)
                target.color = color;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (var target in targets)
            target.color = targetColor;
    }

    /// <summary>
    /// Runs the same timed loop for UI Image colors.
    /// </summary>
    public static IEnumerator ChangeColor(UnityEngine.UI.Image[] targets, Color startColor, Color targetColor, float time, System.Func<float, float> easing)
    {
        float startTime = Time.time;
        float delta = 0f;
        while (delta < time)
        {
            float ratio = (easing == null) ? delta / time : easing(delta / time);

            Color color = Color.LerpUnclamped(startColor, targetColor, ratio);
            foreach (var target in targets)
                target.color = color;
            yield return null;
            delta = Time.time - startTime;
        }

        foreach (var target in targets)
            target.color = targetColor;
    }
}

/*
 * Pulses the object's scale at the beats-per-minute rate given to SetFrequency, which also
 * restarts the beat timing; a rate of zero or less holds the scale at 1.
 */
using UnityEngine;

public class HeartMonitorEffect : MonoBehaviour {
    private readonly float beatTime = 0.2f;
    private readonly float beatScale = 0.2f;

    private float frequency;
    private float startTime;

    public void SetFrequency(float pulse) {
        frequency = pulse;
        startTime = Time.time;
    }

    void Update() {
        if (frequency <= 0f) {
            transform.localScale = Vector3.one;
            return;
        }
        float period = 60f / frequency;
        // At 120 bpm the period is 0.5 s and each beat lasts 0.2 s, peaking at scale 1.2; at 300
        // bpm the 0.2 s period caps the beat at 0.1 s.
        float duration = Mathf.Min(beatTime, period * 0.5f);
        float phase = (Time.time - startTime) % period;
        float scale = (phase < duration) ? 1f + beatScale * Mathf.Sin(Mathf.PI * phase / duration) : 1f;
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}

/*
 * Blinks the object's first child while shooting, on for the first 0.2 s of every 0.6 s counted
 * from StartShooting; StopShooting turns it off. SetFlash does nothing when there is no child.
 */
using UnityEngine;

public class TankShootEffect : MonoBehaviour {
    private readonly float period = 0.6f;
    private readonly float flashTime = 0.2f;

    private bool shooting;
    private float startTime;

    public void StartShooting() {
        if (shooting) {
            return;
        }
        shooting = true;
        startTime = Time.time;
        SetFlash(true);
    }

    public void StopShooting() {
        shooting = false;
        SetFlash(false);
    }

    void Update() {
        if (shooting) {
            SetFlash((Time.time - startTime) % period < flashTime);
        }
    }

    private void SetFlash(bool on) {
        if (transform.childCount > 0 && transform.GetChild(0).gameObject.activeSelf != on) {
            transform.GetChild(0).gameObject.SetActive(on);
        }
    }
}

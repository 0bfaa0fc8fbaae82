/*
 * Shakes the object around its local position from StartEffect, up to 4 units on x and y along two
 * sine waves of different rates, and restores that position at StopEffect. Repeat calls are
 * ignored, so the saved position is not overwritten mid-shake.
 */
using UnityEngine;

public class TankMovementEffect : MonoBehaviour {
    private readonly float amplitude = 4f;

    private bool moving;
    private Vector3 startPosition;

    public void StartEffect() {
        if (moving) {
            return;
        }
        startPosition = transform.localPosition;
        moving = true;
    }

    public void StopEffect() {
        if (!moving) {
            return;
        }
        moving = false;
        transform.localPosition = startPosition;
    }

    void Update() {
        if (!moving) {
            return;
        }
        transform.localPosition = new Vector3(startPosition.x + amplitude * Mathf.Sin(Time.time * 37f),
            startPosition.y + amplitude * Mathf.Sin(Time.time * 53f), startPosition.z);
    }
}

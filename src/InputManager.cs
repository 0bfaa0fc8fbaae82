/*
 * Tracks the first touch each frame, turns its screen position into a world position, tests for a
 * 2D collider there, and reports start, change and end through a static event. Update dispatches
 * on the touch phase to StartInput, UpdateInput or EndInput. The first two refresh position and
 * hit info before raising the event, so listeners read current values. The static inputEnabled
 * flag stops all processing, while inputActive only makes delta read zero after a touch ends.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Result of a zero-length 2D raycast at the touch's world position, refreshed on start and on
    /// each move.
    /// </summary>
    public RaycastHit2D currentHitInfo;

    private Vector2 currentWorldPosition;
    private Vector2 lastPosition;
    private Vector2 currentPosition;
    private Vector2 _delta;
    private static InputManager _instance;

    private bool inputActive = true;

    public delegate void InputEventHandler(InputPhase inputPhase);

    public enum InputPhase
    {
        Start = 0,
        End = 1,
        Changed = 2,
    }

    public static bool inputEnabled = true;
    public static event InputEventHandler InputEvent;

    public static InputManager instance
    {
        get
        {
            // Unity's object bool check also treats a destroyed instance as missing, so the scene
            // search runs again and the result is cached.
            if (!_instance)
            {
                _instance = FindObjectOfType<InputManager>();
            }

            return _instance;
        }
    }

    public Vector2 delta
    {
        get
        {
            // After EndInput, callers see zero even though _delta keeps its last value.
            if (inputActive)
            {
                return _delta;
            }

            return Vector2.zero;
        }
    }

    public Vector3 worldPosition
    {
        get
        {
            return currentWorldPosition;
        }
    }

    public Vector2 screenPosition
    {
        get
        {
            return currentPosition;
        }
    }

    private void Update()
    {
        if (!inputEnabled)
        {
            return;
        }

        if (Input.touches.Length > 0)
        {
            Touch touch = Input.GetTouch(0);
            // Cleared on every frame that has a touch, so Stationary frames report no movement;
            // only Moved sets it again.
            _delta = Vector2.zero;

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    StartInput(touch.position);
                    break;

                case TouchPhase.Moved:
                    UpdateInput(touch.position);
                    break;

                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    EndInput();
                    break;
            }
        }
    }

    private void StartInput(Vector2 position)
    {
        inputActive = true;
        // Setting both makes the first Moved frame measure delta from the touch start.
        lastPosition = currentPosition = position;

        UpdateHitInfo();

        if (InputEvent != null)
        {
            InputEvent(InputPhase.Start);
        }
    }

    private void UpdateInput(Vector2 position)
    {
        lastPosition = currentPosition;
        currentPosition = position;
        // For example, last (100,50) and new (110,45) give a delta of (10,-5).
        _delta        = currentPosition - lastPosition;

        UpdateHitInfo();

        // Changed is raised only when the position really moved, not on every Moved frame.
        if (InputEvent != null && !currentPosition.Equals(lastPosition))
        {
            InputEvent(InputPhase.Changed);
        }
    }

    private void EndInput()
    {
        inputActive = false;

        if (InputEvent != null)
        {
            InputEvent(InputPhase.End);
        }
    }

    private void UpdateHitInfo()
    {
        // Requires a camera tagged MainCamera; the Vector2 goes in with z of 0, and the result's z
        // is dropped on storing.
        currentWorldPosition = Camera.main.ScreenToWorldPoint(currentPosition);
        // A zero direction turns the raycast into a point test for colliders at that position.
        currentHitInfo       = Physics2D.Raycast(currentWorldPosition, Vector2.zero);
    }
}

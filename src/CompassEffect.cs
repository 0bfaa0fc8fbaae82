/*
 * Drives a compass value strip. Each direction maps to one or more x positions, and the strip
 * slides to one of them chosen at random. Requests that arrive during a slide are queued and
 * applied afterwards. An Anomaly keeps jumping to random directions with short slides until
 * another direction comes in, and between slides Update jitters the strip around the last target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CompassEffect : GameEffect {
    
    public enum Directions {
        Default,
        North,
        South,
        East,
        West,
        Anomaly
    }

    Directions currentDirection;
    Queue<Directions> directionsQueue;
    bool playingAnimation;
    Vector2 defaultPosition;

    RectTransform valueTransform;
    bool inited = false;

    /// <summary>
    /// Candidate anchoredPosition.x values for each direction; east has three and the others two,
    /// and one is picked at random per slide.
    /// </summary>
    readonly float[] north = new float[] { 230f, -970f };
    readonly float[] south = new float[] { 835f, -370f };
    readonly float[] west = new float[] { 535f, -665f };
    readonly float[] east = new float[] { 1140f, -60f, -1270f };
    
    public override void Init () {
        directionsQueue = new Queue<Directions>();
        valueTransform = (RectTransform) GetComponent<Transform>().FindChild("valuesMask/value");
        inited = true;
    }

    /// <summary>
    /// Requests made during a slide are queued without checks. Otherwise a repeat of the current
    /// direction is ignored, and Anomaly starts with a slide to North.
    /// </summary>
    public void SetDirection(Directions _direction) {
        if (playingAnimation) {
            directionsQueue.Enqueue(_direction);
            return;
        }
        if (currentDirection == _direction) {
            return;
        }
        currentDirection = _direction;
        
        if (currentDirection == Directions.Anomaly) {
            StartCoroutine(SetDirectionRoutine(Directions.North));
        } else {
            StartCoroutine(SetDirectionRoutine(_direction));
        }
    }

    

    IEnumerator SetDirectionRoutine(Directions _direction) {
        playingAnimation = true;
        Vector2 startPosition = valueTransform.anchoredPosition;

        float[] valuePool = null;
        
        switch (_direction) {
            case Directions.East:
                valuePool = east;
                break;
            case Directions.North:
                valuePool = north;
                break;
            case Directions.South:
                valuePool = south;
                break;
            case Directions.West:
                valuePool = west;
                break;
            default:
                Debug.LogError("WRONG DIRECTION");
                break;
        }
        
        if (valuePool != null) {
            // Only x changes; the strip keeps its current y.
            Vector2 targetPosition = new Vector2(valuePool[UnityEngine.Random.Range(0, valuePool.Length)], startPosition.y);
            
            // Stored before the slide so Update's jitter is centred on the new target.
            defaultPosition = targetPosition;
            // Anomaly slides take 0.4 to 1 s, normal ones 1.4 to 2 s.
            float time = (currentDirection == Directions.Anomaly) ? UnityEngine.Random.Range(.4f, 1f) : UnityEngine.Random.Range(1.4f, 2f);
            yield return StartCoroutine(GameUtils.Move(new RectTransform[] {valueTransform}, startPosition, targetPosition, time, EasingFunctions.BackOutCubic));
        }
        playingAnimation = false;
        
        // Drains the queue until it finds a direction different from the current one, dropping
        // queued duplicates and Default entries. The direction found goes through SetDirection,
        // which now starts its own slide.
        if (directionsQueue.Count > 0) {
            Directions nextDirection = Directions.Default;
            while (nextDirection == Directions.Default && directionsQueue.Count > 0) {
                nextDirection = directionsQueue.Dequeue();
                if (nextDirection == currentDirection) {
                    nextDirection = Directions.Default;
                    continue;
                }
            }
            if (nextDirection != Directions.Default) {
                SetDirection(nextDirection);
                yield break;
            }
        }
        if (currentDirection == Directions.Anomaly) {                
            // Range with int arguments excludes the upper bound, so this yields 1 to 4, which is
            // North, South, East or West. currentDirection stays Anomaly, so the fast timing
            // applies.
            StartCoroutine(SetDirectionRoutine((Directions)UnityEngine.Random.Range(1, 5)));
        }
        
    }

    /// <summary>
    /// Maps the "direction" variable: 1 North, 2 East, 3 South, 4 West, 0 Anomaly; other values and
    /// a missing key change nothing.
    /// </summary>
    public override void ApplyChanges () {
        if (GlobalStat.variables.ContainsKey("direction")) {
            int val = (int) GlobalStat.variables["direction"];
            switch (val) {
                case 1:
                    SetDirection(Directions.North);
                    break;
                case 2:
                    SetDirection(Directions.East);
                    break;
                case 3:
                    SetDirection(Directions.South);
                    break;
                case 4:
                    SetDirection(Directions.West);
                    break;
                case 0:
                    SetDirection(Directions.Anomaly);
                    break;
            }
        }
    }

    /// <summary>
    /// State of the idle jitter: each cycle lerps from shakeStart to shakeTarget over shakeTime
    /// seconds, counted from shakeStartTime.
    /// </summary>
    float shakeTime;
    float shakeStartTime;

    Vector2 shakeTarget;
    Vector2 shakeStart;


	// Update is called once per frame
	void Update () {
        // No jitter runs during a slide, so the two never move the strip at once, and none runs
        // before Init has found the transform.
        if (playingAnimation || !inited) {
            return;
        }
        float time = Time.time - shakeStartTime;
        if (time < shakeTime) {
            float ratio = EasingFunctions.DynamicRatio(time / shakeTime);
            valueTransform.anchoredPosition = Vector2.Lerp(shakeStart, shakeTarget, ratio);
        } else {
            // A new cycle starts from where the previous one ended, so motion stays continuous.
            // Example: a defaultPosition.x of 535 and a random factor of -0.5 give a target x of
            // 500.
            shakeStart = valueTransform.anchoredPosition;
            shakeStartTime = Time.time;
            shakeTime = UnityEngine.Random.Range(1f, 1.4f);
            shakeTarget = defaultPosition + new Vector2(70f, 0f) * UnityEngine.Random.Range(-1f, 1f);
        }
	}
}

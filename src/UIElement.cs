/*
 * Base for pooled chat elements: each one serializes to a description string, rebuilds from one,
 * refreshes its visuals and animates in, and busy flags a running animation.
 */
using UnityEngine;

public abstract class UIElement : MonoBehaviour {
    public bool busy;

    public abstract string GetDescriptionString();
    public abstract void InitWithString(string descriptionString);
    public abstract Coroutine UpdateVisuals();
    public abstract Coroutine InitAndAppear(string description);
}

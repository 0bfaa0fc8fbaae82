/*
 * Base for scene effects: Init prepares references, ApplyChanges reacts to game variables.
 */
using UnityEngine;

public abstract class GameEffect : MonoBehaviour {
    public abstract void Init();
    public abstract void ApplyChanges();
}

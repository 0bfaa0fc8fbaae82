/*
 * Abstract menu animation contract: instant open and close, coroutine versions of both, and a
 * coroutine showing or hiding a button container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class MenuAnimator : MonoBehaviour {
    public abstract void OpenMenu();
    public abstract void CloseMenu();
    public abstract IEnumerator OpenMenuRoutine();
    public abstract IEnumerator CloseMenuRoutine();
    public abstract IEnumerator ToggleButtonsRoutine(Transform buttonContainer, bool hide);
}

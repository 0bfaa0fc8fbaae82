/*
 * Animates a menu panel named "back" between a collapsed and an expanded size. It swaps the main
 * button's icon and shows or hides the children of the "buttons" container. The coroutine versions
 * blink the icon, then resize width and height in two separate steps, and keep the main button
 * non-interactable until the last step ends. The instant versions only set the final size and
 * sprite. Every child is found by path under this object, so "back", "back/dalvovanButton/icon"
 * and "buttons" must exist in the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AliceMenuAnimator : MenuAnimator {
    Transform _cachedTransform;

    /// <summary>
    /// Panel sizes written to the "back" RectTransform's sizeDelta: collapsed is minWidth by
    /// minHeight, expanded is maxWidth by maxHeight.
    /// </summary>
    readonly float minWidth = 922f;
    readonly float maxWidth = 1322f;

    readonly float minHeight = 400f;
    readonly float maxHeight = 1613f;

    /// <summary>
    /// Looks the Transform up on first use and reuses it afterwards.
    /// </summary>
    Transform cachedTransform {
        get {
            if (_cachedTransform == null) {
                _cachedTransform = GetComponent<Transform>();
            }
            return _cachedTransform;
        }
    }
    /// <summary>
    /// Runs about 1.45 s in all. The icon fades to 40% alpha in 0.35 s, then blinks three times at
    /// 0.1 s each, ending transparent. The width then shrinks from maxWidth to minWidth at full
    /// height in 0.4 s, and the height shrinks to minHeight in another 0.4 s. The button hide and
    /// the icon fade-in run alongside the width shrink and are not awaited.
    /// </summary>
    public override IEnumerator CloseMenuRoutine() {
        Transform buttonTransform = cachedTransform.FindChild("back/dalvovanButton");
        Button button = buttonTransform.GetComponent<Button>();
        // A non-interactable Button does not fire onClick, so clicks are ignored until the
        // sequence finishes.
        button.interactable = false;

        Transform iconTransform = buttonTransform.FindChild("icon");
        Image icon = iconTransform.GetComponent<Image>();

        float fadeTime = .35f;
        float blinkTime = .1f;
        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                (new Color(1f, 1f, 1f, .4f)),
                fadeTime,
                EasingFunctions.InCubic));

        
        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                Color.clear,
                blinkTime,
                EasingFunctions.InCubic));

        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.clear,
                Color.white,
                blinkTime,
                EasingFunctions.InCubic));

        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                Color.clear,
                blinkTime,
                EasingFunctions.InCubic));

        
        // Started without yield so the buttons shrink while the panel narrows.
        StartCoroutine(ToggleButtonsRoutine(cachedTransform.FindChild("buttons"), true));

       
        float scaleTime = .4f;
        RectTransform backTransform = (RectTransform) cachedTransform.FindChild("back");

        StartCoroutine(GameUtils.Scale(new RectTransform[] {backTransform}, new Vector2(maxWidth, maxHeight), new Vector2(minWidth, maxHeight), scaleTime, EasingFunctions.BackOutCubic));

        // The sprite is swapped while the icon is fully transparent after the last blink, then
        // faded back in over 0.35 s.
        icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuOpen");

        StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.clear,
                Color.white,
                fadeTime,
                EasingFunctions.InCubic));

        // Waits for the unawaited width shrink to finish before the height shrink starts, so the
        // two resizes do not overlap.
        yield return new WaitForSeconds(scaleTime);

        yield return StartCoroutine(GameUtils.Scale(new RectTransform[] {backTransform}, new Vector2(minWidth, maxHeight), new Vector2(minWidth, minHeight), scaleTime, EasingFunctions.BackInCubic));
        button.interactable = true;


    }

    /// <summary>
    /// Mirror of CloseMenuRoutine with the same icon fade and blinks. The width then grows to
    /// maxWidth at minHeight, then the height grows to maxHeight, and the buttons appear only once
    /// the panel is full size.
    /// </summary>
    public override IEnumerator OpenMenuRoutine() {
        Transform buttonTransform = cachedTransform.FindChild("back/dalvovanButton");
        Button button = buttonTransform.GetComponent<Button>();
        button.interactable = false;

        Transform iconTransform = buttonTransform.FindChild("icon");
        Image icon = iconTransform.GetComponent<Image>();

        float fadeTime = .35f;
        float blinkTime = .1f;
        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                (new Color(1f, 1f, 1f, .4f)),
                fadeTime,
                EasingFunctions.InCubic));

        
        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                Color.clear,
                blinkTime,
                EasingFunctions.InCubic));

        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.clear,
                Color.white,
                blinkTime,
                EasingFunctions.InCubic));

        yield return StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.white,
                Color.clear,
                blinkTime,
                EasingFunctions.InCubic));

        
        
        float scaleTime = .4f;
        RectTransform backTransform = (RectTransform) cachedTransform.FindChild("back");
        
        StartCoroutine(GameUtils.Scale(new RectTransform[] {backTransform}, new Vector2(minWidth, minHeight), new Vector2(maxWidth, minHeight), scaleTime, EasingFunctions.BackOutCubic));

        icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuClose");

        StartCoroutine(GameUtils.ChangeColor(
                new Image[] {icon},
                Color.clear,
                Color.white,
                fadeTime,
                EasingFunctions.InCubic));

        yield return new WaitForSeconds(scaleTime);

        // Both growth steps use BackOutCubic, while the closing height shrink uses BackInCubic.
        yield return StartCoroutine(GameUtils.Scale(new RectTransform[] {backTransform}, new Vector2(maxWidth, minHeight), new Vector2(maxWidth, maxHeight), scaleTime, EasingFunctions.BackOutCubic));

        // Not awaited, so the main button becomes interactable while the buttons are still popping
        // in.
        StartCoroutine(ToggleButtonsRoutine(cachedTransform.FindChild("buttons"), false));
        button.interactable = true;
    }


    /// <summary>
    /// Hiding scales every child from one to zero in 0.3 s, then deactivates the container. Showing
    /// restores each child's earlier activeSelf and pops the children in one by one, 0.15 s each,
    /// started 0.02 s apart. With nine children the last one starts 0.16 s after the first.
    /// </summary>
    public override IEnumerator ToggleButtonsRoutine(Transform buttonContainer, bool hide) {
        RectTransform[] transforms = new RectTransform[buttonContainer.childCount];
        Vector2[] startPositions = new Vector2[buttonContainer.childCount];
        bool[] shown = new bool[buttonContainer.childCount];
        for (int i=0; i<buttonContainer.childCount; i++) {
            transforms[i] = (RectTransform) buttonContainer.GetChild(i);
            startPositions[i] = transforms[i].anchoredPosition;
            // Captured before anything is deactivated, so a child that was already inactive stays
            // inactive when shown again.
            shown[i] = transforms[i].gameObject.activeSelf;
            if (!hide) {
                // Children are switched off first so none is visible at full scale when the
                // container is activated below.
                transforms[i].gameObject.SetActive(false);
            }
        }

        if (hide) {
            float time = .3f;
            yield return StartCoroutine(GameUtils.Scale((Transform[])transforms, Vector3.one, Vector3.zero, time, EasingFunctions.BackInCubic));

            buttonContainer.gameObject.SetActive(false);
        } else {
            float time = .15f;
            buttonContainer.gameObject.SetActive(true);
            for (int i=0; i<transforms.Length; i++) {
                transforms[i].gameObject.SetActive(shown[i]);
                StartCoroutine(GameUtils.Scale(new Transform[] {transforms[i]}, Vector3.zero, Vector3.one, time, EasingFunctions.BackOutCubic));    
                yield return new WaitForSeconds(.02f);   
            }
        }
    }
    /// <summary>
    /// Instant collapse without animation; it touches neither the buttons container nor the
    /// button's interactable state.
    /// </summary>
    public override void CloseMenu() {
        RectTransform backPanel = (RectTransform) cachedTransform.FindChild("back");
        backPanel.sizeDelta = new Vector2(minWidth, minHeight);

        Image icon = cachedTransform.FindChild("back/dalvovanButton/icon").GetComponent<Image>();
        icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuOpen");
    }

    public override void OpenMenu() {
        RectTransform backPanel = (RectTransform) cachedTransform.FindChild("back");
        backPanel.sizeDelta = new Vector2(maxWidth, maxHeight);

        Image icon = cachedTransform.FindChild("back/dalvovanButton/icon").GetComponent<Image>();
        icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuClose");
    }
}

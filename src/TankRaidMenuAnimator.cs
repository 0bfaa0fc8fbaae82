/*
 * Animates a menu panel between a small closed size and a large open size, and swaps the toggle
 * button's icon sprite halfway through. Both animated routines lock the button, slide the icon
 * out, change its sprite, slide it back in, resize the back panel in two steps and then unlock the
 * button. Closing hides the child buttons while the panel shrinks. Opening reveals them one by one
 * after the panel has grown. The instant variants only set the final size and sprite.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TankRaidMenuAnimator : MenuAnimator {

	private Transform _cachedTransform;
	/// <summary>
	/// Panel sizes are applied through sizeDelta: closed is 600 by 350 and open is 1100 by 1500.
	/// </summary>
	private readonly float minWidth = 600f;
	private readonly float maxWidth = 1100f;
	private readonly float minHeight = 350f;
	private readonly float maxHeight = 1500f;

	private Transform cachedTransform {
		get {
			if (_cachedTransform == null) {
				_cachedTransform = GetComponent<Transform>();
			}
			return _cachedTransform;
		}
	}

	public override IEnumerator CloseMenuRoutine() {

		Transform buttonTransform = cachedTransform.FindChild("back/dalvovanButton");
		Button button = buttonTransform.GetComponent<Button>();
		button.interactable = false;
		
		RectTransform iconTransform = buttonTransform.FindChild("mask/icon") as RectTransform;
		Image icon = iconTransform.GetComponent<Image>();
		float iconChangeTime = 0.8f;
		// The icon turns 90 degrees and slides to (-150, -150) over 0.8 s. Only the slide is
		// awaited, but both use the same time and easing, so they finish together.
		StartCoroutine(GameUtils.Rotate(new Transform[]{iconTransform}, Quaternion.identity, Quaternion.Euler(new Vector3(0, 0, 90)), iconChangeTime, EasingFunctions.InCubic));
		yield return StartCoroutine(GameUtils.Move(new RectTransform[]{iconTransform}, new Vector2(), new Vector2(-150, -150), iconChangeTime, EasingFunctions.InCubic));
		// The sprite changes while the icon is out of place. It then slides back in from the
		// opposite corner (150, -150), turning from -90 degrees to upright. These two are not
		// awaited, so the resize below overlaps them.
		icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuOpen");
		StartCoroutine(GameUtils.Move(new RectTransform[]{iconTransform}, new Vector2(150, -150), new Vector2(), iconChangeTime, EasingFunctions.OutCubic));
		StartCoroutine(GameUtils.Rotate(new Transform[]{iconTransform}, Quaternion.Euler(new Vector3(0, 0, -90)), Quaternion.identity, iconChangeTime, EasingFunctions.OutCubic));
		StartCoroutine (ToggleButtonsRoutine (cachedTransform.FindChild ("buttons"), true));

		float scaleTime = 0.5f;
		RectTransform backTransform = cachedTransform.FindChild("back") as RectTransform;
		// Width shrinks first at full height, then height. At 0.5 s per step, the button stays
		// locked for about 0.8 + 0.5 + 0.5 = 1.8 s.
		yield return StartCoroutine(GameUtils.Scale(new RectTransform[]{backTransform}, new Vector2(maxWidth, maxHeight), new Vector2(minWidth, maxHeight), scaleTime, EasingFunctions.BackOutCubic));
		yield return StartCoroutine(GameUtils.Scale(new RectTransform[]{backTransform}, new Vector2(minWidth, maxHeight), new Vector2(minWidth, minHeight), scaleTime, EasingFunctions.BackInCubic));
		button.interactable = true;

	}
		
	public override IEnumerator OpenMenuRoutine() {

		Transform buttonTransform = cachedTransform.FindChild("back/dalvovanButton");
		Button button = buttonTransform.GetComponent<Button>();
		button.interactable = false;
		
		RectTransform iconTransform = buttonTransform.FindChild("mask/icon") as RectTransform;
		Image icon = iconTransform.GetComponent<Image>();
		float iconChangeTime = 0.8f;
		StartCoroutine(GameUtils.Rotate(new Transform[]{iconTransform}, Quaternion.identity, Quaternion.Euler(new Vector3(0, 0, 90)), iconChangeTime, EasingFunctions.InCubic));
		yield return StartCoroutine(GameUtils.Move(new RectTransform[]{iconTransform}, new Vector2(), new Vector2(-150, -150), iconChangeTime, EasingFunctions.InCubic));
		icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuClose");
		StartCoroutine(GameUtils.Move(new RectTransform[]{iconTransform}, new Vector2(150, -150), new Vector2(), iconChangeTime, EasingFunctions.OutCubic));
		StartCoroutine(GameUtils.Rotate(new Transform[]{iconTransform}, Quaternion.Euler(new Vector3(0, 0, -90)), Quaternion.identity, iconChangeTime, EasingFunctions.OutCubic));

		float scaleTime = 0.5f;
		RectTransform backTransform = cachedTransform.FindChild("back") as RectTransform;
		// Yielding the enumerator runs the width step nested inside this routine, so the height
		// step still waits for it.
		yield return GameUtils.Scale(new RectTransform[]{backTransform}, new Vector2(minWidth, minHeight), new Vector2(maxWidth, minHeight), scaleTime, EasingFunctions.BackOutCubic);
		yield return StartCoroutine(GameUtils.Scale(new RectTransform[]{backTransform}, new Vector2(maxWidth, minHeight), new Vector2(maxWidth, maxHeight), scaleTime, EasingFunctions.BackOutCubic));
		// Buttons appear only after the panel reaches full size. This call is not awaited, so the
		// button unlocks while they are still appearing.
		StartCoroutine (ToggleButtonsRoutine (cachedTransform.FindChild ("buttons"), false));

		button.interactable = true;
	}

	public override IEnumerator ToggleButtonsRoutine(Transform buttonContainer, bool hide) {

		// Each child's active state is recorded first. When showing, every child is deactivated,
		// and the loop below restores the recorded state one child at a time, so children that
		// were inactive stay hidden.
		RectTransform[] transforms = new RectTransform[buttonContainer.childCount];
		Vector2[] startPositions = new Vector2[buttonContainer.childCount];
		bool[] shown = new bool[buttonContainer.childCount];

		for (int i = 0;i<buttonContainer.childCount;i++) {
			transforms[i] = buttonContainer.GetChild(i) as RectTransform;
			startPositions[i] = transforms[i].anchoredPosition;
			shown[i] = transforms[i].gameObject.activeSelf;
			if (!hide) transforms[i].gameObject.SetActive(false);
		}

		if (hide) {

			float time = 0.3f;
			// All children shrink together in 0.3 s, and then the container is hidden. Their scale
			// stays at zero, which the show branch overwrites by growing each child from zero.
			yield return StartCoroutine(GameUtils.Scale((Transform[])transforms, Vector3.one, Vector3.zero, time, EasingFunctions.BackInCubic));
			buttonContainer.gameObject.SetActive(false);
			
		} else {

			float time = 0.15f;
			buttonContainer.gameObject.SetActive(true);

			// Each child grows over 0.15 s, with 0.02 s between starts. With 5 children the
			// routine ends at 0.1 s, before the last child has finished growing.
			for (int i = 0;i<transforms.Length;i++) {
				transforms[i].gameObject.SetActive(shown[i]);
				StartCoroutine(GameUtils.Scale(new Transform[]{transforms[i]}, Vector3.zero, Vector3.one, time, EasingFunctions.BackOutCubic));
				yield return new WaitForSeconds(0.02f);

			}

		}

	}
		
	/// <summary>
	/// Sets the closed size and sprite immediately and leaves the buttons as they are.
	/// </summary>
	public override void CloseMenu() {
		RectTransform backTransform = cachedTransform.FindChild("back") as RectTransform;
		backTransform.sizeDelta = new Vector2(minWidth, minHeight);
		Image icon = cachedTransform.FindChild("back/dalvovanButton/mask/icon").GetComponent<Image>();
		icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuOpen");
	}

	public override void OpenMenu() {
		RectTransform backTransform = cachedTransform.FindChild("back") as RectTransform;
		backTransform.sizeDelta = new Vector2(maxWidth, maxHeight);
		Image icon = cachedTransform.FindChild("back/dalvovanButton/mask/icon").GetComponent<Image>();
		icon.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "Icons/menuClose");
	}

}

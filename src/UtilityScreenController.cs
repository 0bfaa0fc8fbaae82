/*
 * Base screen that hides itself when its optional close button is clicked and, on opening, toggles
 * the scene's MenuController before showing itself. Awake calls the overridable Init, so
 * subclasses extend setup there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UtilityScreenController : MonoBehaviour {

	public Text textBlock;
	public Button closeButton;

	private MenuController menu;

	protected virtual void Awake() {
		Init ();
	}

	protected virtual void Init() {
		if (closeButton) {
			closeButton.onClick.AddListener (() => {
				CloseScreen ();
			});
		}
		menu = FindObjectOfType<MenuController>();
	}

	public virtual void OpenScreen() {
		menu.ToggleMenu();
		gameObject.SetActive (true);

	}

	public virtual void CloseScreen() {
		gameObject.SetActive (false);
	}
	
}

/*
 * Each frame, hides this RectTransform's first child once its world y leaves -8..8 and shows it
 * again only after y returns inside -6..6. The gap between the two bands stops flicker near a
 * boundary.
 */
using UnityEngine;

public class DalvovanOptimizationController : MonoBehaviour {

	RectTransform cachedTransform;
	GameObject cachedObject;

	void Awake() { 
		cachedTransform = GetComponent<RectTransform>();		
	}

	// Use this for initialization
	void Start () {
		Init();
	}

	public void Init() {
		cachedObject = cachedTransform.GetChild(0).gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		CheckPosition();
	}

	public void CheckPosition() {
		if (cachedObject.activeSelf) {
			if (cachedTransform.position.y > 8f || cachedTransform.position.y < -8f) {
				cachedObject.SetActive(false);
				Debug.Log("DIS");
			}
		} else {
			// Re-enabling needs y strictly inside -6..6, e.g. y 7 keeps it hidden.
			if (cachedTransform.position.y < 6f) {
				if (cachedTransform.position.y > -6f) {
					cachedObject.SetActive(true);
					Debug.Log("ENA");
				}
			}
		}
	}
}

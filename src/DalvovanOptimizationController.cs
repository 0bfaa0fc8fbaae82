using UnityEngine;

/// <summary>
/// Hides child 0 once this item moves beyond y ±8 and shows it again only inside ±6. The gap stops
/// it toggling every frame near one boundary.
/// </summary>
public class DalvovanOptimizationController : MonoBehaviour {

	RectTransform cashedTransform;
	GameObject cashedObject;

	void Awake() { 
		cashedTransform = GetComponent<RectTransform>();		
	}

	// Use this for initialization
	void Start () {
		Init();
	}

	public void Init() {
		// Requires at least one child. Public so the cached child can be read again.
		cashedObject = cashedTransform.GetChild(0).gameObject;
	}
	
	// Update is called once per frame
	void Update () {
		CheckPosition();
	}

	public void CheckPosition() {
		if (cashedObject.activeSelf) {
			if (cashedTransform.position.y > 8f || cashedTransform.position.y < -8f) {
				cashedObject.SetActive(false);
				Debug.Log("DIS");
			}
		} else {
			if (cashedTransform.position.y < 6f) {
				if (cashedTransform.position.y > -6f) {
					cashedObject.SetActive(true);
					Debug.Log("ENA");
				}
			}
		}
	}
}

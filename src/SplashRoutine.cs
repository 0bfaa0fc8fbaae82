/*
 * Keeps the splash up until GlobalStat.initialized turns true. It then waits one frame, re-enables
 * the heart monitor hidden in Start, and deactivates the splash object. The started flag makes
 * this run once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SplashRoutine : MonoBehaviour {	
	bool started;

	HeartMonitorEffect heartMonitorEffect;
	
	void Start() {
		heartMonitorEffect = FindObjectOfType<HeartMonitorEffect>();
		if (heartMonitorEffect != null) {
			heartMonitorEffect.gameObject.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {		
		if (GlobalStat.initialized && !started) {
			started = true;			
			StartCoroutine(HideSplashRoutine());
		}
	}

	private IEnumerator HideSplashRoutine() {
		yield return null;

		if (heartMonitorEffect != null) {
			heartMonitorEffect.gameObject.SetActive(true);
		}
				
		gameObject.SetActive(false);
	}
}

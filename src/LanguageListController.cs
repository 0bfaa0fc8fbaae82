/*
 * Builds a language picker. For each of Russian, English and German that LocalizationManager
 * reports as present, InitButtons clones the answer button prefab into the child named "content",
 * labels it and wires its click to ChangeLocale. ChangeLocale only forwards the chosen language to
 * EventManager. Calling InitButtons again adds another set of buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LanguageListController : UtilityScreenController
{
    public void InitButtons()
    {
        GameObject newButton = null;
        GameObject buttonPrefab = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "answerButton");
        RectTransform contentRectTransform = GetComponent<Transform>().FindChild("content") as RectTransform;

        if (LocalizationManager.GotLocalization ("ru")) 
		{
			newButton = Instantiate(buttonPrefab);
			// Passing false keeps the prefab's local layout values instead of its world position,
			// so the button fits the content layout.
			newButton.GetComponent<RectTransform>().SetParent(contentRectTransform, false);
			newButton.GetComponentInChildren<Text>().text = "Русский";
			// Each listener captures a fixed language, and buttons appear in the order of these
			// checks.
			newButton.GetComponent<Button>().onClick.AddListener(() => { ChangeLocale(SystemLanguage.Russian); });
		}

		if (LocalizationManager.GotLocalization ("en")) 
		{
			newButton = Instantiate(buttonPrefab);
			newButton.GetComponent<RectTransform>().SetParent(contentRectTransform, false);
			newButton.GetComponentInChildren<Text>().text = "English";
			newButton.GetComponent<Button>().onClick.AddListener(() => { ChangeLocale(SystemLanguage.English); });
		}

		if (LocalizationManager.GotLocalization ("de")) 
		{
			newButton = Instantiate(buttonPrefab);
			newButton.GetComponent<RectTransform>().SetParent(contentRectTransform, false);
			newButton.GetComponentInChildren<Text>().text = "Deutsche";
			newButton.GetComponent<Button>().onClick.AddListener(() => { ChangeLocale(SystemLanguage.German); });
		}
    }

    void ChangeLocale(SystemLanguage targetLocale)
    {
        EventManager.SendChangeLanguageEvent(targetLocale);
    }
}

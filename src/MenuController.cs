/*
 * Builds the menu at startup from the buttons list and wires each button to its action. It then
 * freezes the grid layout, adjusts a few buttons by hand and leaves the menu closed. The main
 * button toggles between open and closed through the MenuAnimator on the same object. UpdateMenu
 * rewrites the music, sound and fast-mode icons and labels from GlobalStat, and opening the menu
 * also closes the checkpoint, watch and language screens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour {


    /// <summary>
    /// Buttons are added to the grid in this order, and each name also becomes the child's name
    /// used by later path lookups.
    /// </summary>
    string[] buttons = new string[] { "watch", "language", "music", "sound", "like", "moreGames", "restart", "checkpoint", "fastMode" };

    Button mainButton;
    bool closed;
    CheckpointListController checkpointList;
    WatchScreenController watchScreen;
    LanguageListController languageList;
    MenuAnimator menuAnimator;

    Transform cachedTransform;
    Transform buttonContainer;
    

    void Start () {
        Init();
    }

    public void Init() {
        cachedTransform = GetComponent<Transform>();
        // The menu sits first among its siblings during setup and is moved last once the buttons
        // are built; in Unity UI the last sibling is drawn on top.
        cachedTransform.SetAsFirstSibling();

        mainButton = (cachedTransform.FindChild("back/dalvovanButton")).GetComponent<Button>();
        mainButton.onClick.AddListener(() => {ToggleMenu();});

        buttonContainer = cachedTransform.FindChild("buttons");

        // FindObjectOfType skips inactive objects, so these three screens must be active when Init
        // runs; each is switched off right after being found.
        checkpointList = FindObjectOfType<CheckpointListController>();
        checkpointList.gameObject.SetActive(false);
        watchScreen = FindObjectOfType<WatchScreenController>();
        watchScreen.gameObject.SetActive(false);
        languageList = FindObjectOfType<LanguageListController>();
        languageList.gameObject.SetActive(false);

        menuAnimator = GetComponent<MenuAnimator>();
        InitButtons();
        
    }

    void InitButtons() {
        StartCoroutine(InitButtonsRoutine());
    }

    IEnumerator InitButtonsRoutine() {
        GameObject buttonSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "menuButton");
        string iconPath = "Textures/" + GameConfigManager.resourceFolder + "Icons/";
        foreach (string buttonId in buttons) {
            GameObject button = Instantiate(buttonSample);
            button.name = buttonId;
            RectTransform buttonTransform = button.GetComponent<RectTransform>();
            buttonTransform.SetParent(buttonContainer, false);

            Image buttonIcon = buttonTransform.FindChild("icon").GetComponent<Image>();

            Button buttonComponent = button.GetComponent<Button>();
            // Sound, music and fastMode get no icon here; UpdateMenu sets theirs from the current
            // state.
            switch(buttonId) {
                case "watch":
                
                    buttonComponent.onClick.AddListener(() => {                        
                        watchScreen.OpenScreen();
                    });

                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "clock");
                    break;
                case "language":
                    buttonComponent.onClick.AddListener(() => {                        
                        languageList.OpenScreen();
                    });


                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "languages");
                    break;
                case "sound":
                    buttonComponent.onClick.AddListener(() => {
                        AudioController.instance.ToggleSound();
                        UpdateMenu();
                    });
                    break;
                case "music":
                    buttonComponent.onClick.AddListener(() => {
                        AudioController.instance.ToggleMusic();
                        UpdateMenu();
                    });
                    break;
                case "like":
                    buttonComponent.onClick.AddListener(() => {
                        Application.OpenURL(GameConfigManager.storeURL);                        
                    });

                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "like");
                    break;

                case "moreGames":
                    buttonComponent.onClick.AddListener(() => {
                        Application.OpenURL(GameConfigManager.moreGamesURL);                        
                    });

                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "games");
                    break;

                case "restart":
                    buttonComponent.onClick.AddListener(() => {
                        DalvovanTempController.Restart();
                    });

                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "repeat");
                    break;
                case "checkpoint":
                    buttonComponent.onClick.AddListener(() => {
                        checkpointList.OpenScreen();
                    });

                    buttonIcon.sprite = Resources.Load<Sprite>(iconPath + "animation");
                    break;
                case "fastMode":
                    buttonComponent.onClick.AddListener(() => {
                        GlobalStat.fastMode = !GlobalStat.fastMode;
                        UpdateMenu();
                    });
                    break;
            }
        }

        // Waiting a frame lets the GridLayoutGroup place every button first. The grid is then
        // disabled so its positions stay fixed and the manual changes below are not overwritten.
        yield return new WaitForEndOfFrame();

        GridLayoutGroup grid = buttonContainer.GetComponent<GridLayoutGroup>();
        grid.enabled = false;

        MakeButtonCentered(buttonContainer.FindChild("fastMode") as RectTransform, 60f, 215f);

        // Off iPhone the watch button is hidden and language takes the centred wide slot.
        if (Application.platform != RuntimePlatform.IPhonePlayer) {
            buttonContainer.FindChild("watch").gameObject.SetActive(false);
            MakeButtonCentered(buttonContainer.FindChild("language") as RectTransform, 175f, 130f);
        }
        UpdateLocalization();
        UpdateMenu();

        // The menu starts closed: the container is hidden and the panel collapsed without
        // animation, matching closed = true.
        buttonContainer.gameObject.SetActive(false);
        cachedTransform.SetAsLastSibling();

        menuAnimator.CloseMenu();

        closed = true;
    }

    /// <summary>
    /// Takes the button out of the grid, anchors it at the top centre and makes it two cells plus
    /// one gap wide, keeping its grid y. Example: cells 300 wide with 20 spacing give a width of
    /// 620.
    /// </summary>
    void MakeButtonCentered(RectTransform button, float spacing, float iconSize) {
        GridLayoutGroup grid = buttonContainer.GetComponent<GridLayoutGroup>();

        LayoutElement layoutElement = button.GetComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;

        button.anchorMin = new Vector2(.5f, 1f);
        button.anchorMax = new Vector2(.5f, 1f);

        button.anchoredPosition = new Vector2(0f, button.anchoredPosition.y);
        button.sizeDelta = new Vector3(grid.cellSize.x * 2f + grid.spacing.x, button.sizeDelta.y);

        button.GetComponent<HorizontalLayoutGroup>().spacing = spacing;

        button.FindChild("icon").GetComponent<LayoutElement>().preferredWidth = iconSize; 
    }



    /// <summary>
    /// Relabels only the buttons with fixed text and skips any without a Text component; the toggle
    /// buttons get their labels from UpdateMenu, called at the end.
    /// </summary>
    public void UpdateLocalization() {
        string[] localizableButtons = new string[] { "watch", "language", "like", "moreGames", "restart", "checkpoint" };
        foreach (string buttonName in localizableButtons) {
            Text text = buttonContainer.FindChild(buttonName + "/text").GetComponent<Text>();
            if (text == null) {
                continue;
            }
            text.text = LocalizationManager.GetButtonText(buttonName);
        }
        UpdateMenu();
    }

    /// <summary>
    /// closed flips as soon as the animation starts, not when it ends; the animator keeps the main
    /// button non-interactable meanwhile.
    /// </summary>
    public void ToggleMenu() {
        if (closed) {
            // Labels are refreshed before opening so they reflect any change made while the menu
            // was closed.
            UpdateMenu();
            watchScreen.CloseScreen();
            languageList.CloseScreen ();
            checkpointList.CloseScreen();
            StartCoroutine(menuAnimator.OpenMenuRoutine());                        
        } else {
            StartCoroutine(menuAnimator.CloseMenuRoutine());
        }
        closed = !closed;

    }

    /// <summary>
    /// Icons show the current state and labels the action a press would take. With music on, the
    /// icon is musicOn and the text comes from the musicOff key.
    /// </summary>
    public void UpdateMenu() {
        string texturePath = "Textures/" + GameConfigManager.resourceFolder + "Icons/";
        buttonContainer.FindChild("music/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>(texturePath + (GlobalStat.musicEnabled ? "musicOn" : "musicOff"));
        buttonContainer.FindChild("music/text").GetComponent<Text>().text = GlobalStat.musicEnabled ? LocalizationManager.GetButtonText("musicOff") : LocalizationManager.GetButtonText("musicOn");

        buttonContainer.FindChild("sound/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>(texturePath + (GlobalStat.soundEnabled ? "soundOn" : "soundOff"));
        buttonContainer.FindChild("sound/text").GetComponent<Text>().text = GlobalStat.soundEnabled ? LocalizationManager.GetButtonText("soundOff") : LocalizationManager.GetButtonText("soundOn");

        buttonContainer.FindChild("fastMode/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>(texturePath + (GlobalStat.fastMode ? "fastModeOn" : "fastModeOff"));
        buttonContainer.FindChild("fastMode/text").GetComponent<Text>().text = GlobalStat.fastMode ? LocalizationManager.GetButtonText("fastModeOff") : LocalizationManager.GetButtonText("fastModeOn");
    }
}

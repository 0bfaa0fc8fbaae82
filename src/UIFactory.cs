/*
 * Pools message blocks, answer choosers, chooser lines and answer buttons so they are reused
 * instead of instantiated again. Init must run first: it creates the lists, places an inactive
 * pool object under the scene's Canvas and loads the prefabs from the configured resource folder.
 * Get methods take the oldest pooled object or instantiate a new one, and they do not reparent it,
 * so callers must place it themselves. Destroy methods park objects under the pool and reset them;
 * destroying a chooser also returns its lines and their buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public static class UIFactory {
    private static RectTransform pool;

    private static List<MessageBlock> messages;
    private static List<AnswerChooser> choosers;
    private static List<RectTransform> chooserLines;
    private static List<RectTransform> answerButtons;

    private static GameObject messageSample;
    private static GameObject chooserSample;
    private static GameObject chooserLineSample;
    private static GameObject answerButtonSample;

    public static void Init() {
        messages = new List<MessageBlock>();
        choosers = new List<AnswerChooser>();
        chooserLines = new List<RectTransform>();
        answerButtons = new List<RectTransform>();

        // Requires a Canvas in the scene; if there are several, FindObjectOfType may return any
        // one of them.
        Canvas mainCanvas = Object.FindObjectOfType<Canvas>();

        pool = Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/common/UIPool")).
            GetComponent<RectTransform>();
        pool.SetParent(mainCanvas.GetComponent<RectTransform>(), false);
        // An inactive pool parent hides everything parked under it without changing each object's
        // own active flag.
        pool.gameObject.SetActive(false);

        messageSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "textBlock");
        answerButtonSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "answerButton");
        chooserSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "answerChooser");
        chooserLineSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "answerChooserLine");
    }

    /// <summary>
    /// Returns null for a descriptor type that has no case here.
    /// </summary>
    public static UIElement GetElement(UIElementDescriptor.Type type) {
        switch (type) {
            case UIElementDescriptor.Type.Message:
                return GetMessageBlock();
            case UIElementDescriptor.Type.Chooser:
                return GetAnswerChooser();
        }
        return null;
    }

    public static MessageBlock GetMessageBlock() {
        MessageBlock result = null;
        if (messages.Count > 0) {
            // Takes from the front of the list, so blocks are reused in the order they were
            // returned.
            result = messages[0];

            messages.RemoveAt(0);
        }
        else {
            // New blocks are initialized by GenerateMessage, and pooled ones keep the cached
            // references from that first Init.
            result = GenerateMessage();
        }
        return result;
    }

    public static AnswerChooser GetAnswerChooser() {
        AnswerChooser result = null;
        if (choosers.Count > 0) {
            result = choosers[0];

            choosers.RemoveAt(0);
        }
        else {
            result = GenerateChooser();
        }
        return result;
    }

    public static RectTransform GetChooserLine() {
        RectTransform result = null;
        if (chooserLines.Count > 0) {
            result = chooserLines[0];

            chooserLines.RemoveAt(0);
        }
        else {
            // Lines and buttons need no Init and come straight from their prefab.
            result = Object.Instantiate(chooserLineSample).GetComponent<RectTransform>();
        }
        return result;
    }

    public static RectTransform GetAnswerButton() {
        RectTransform result = null;
        if (answerButtons.Count > 0) {
            result = answerButtons[0];

            answerButtons.RemoveAt(0);
        }
        else {
            result = Object.Instantiate(answerButtonSample).GetComponent<RectTransform>();
        }
        return result;
    }

    public static void DestroyElement(RectTransform element) {
        // Passing false keeps the element's local position, rotation and scale while it sits in
        // the pool.
        element.SetParent(pool, false);
        MessageBlock message = element.GetComponent<MessageBlock>();
        AnswerChooser chooser = element.GetComponent<AnswerChooser>();
        // Undoes the Button that MessageBlock.SetType adds to Success messages for this game id
        // and restores the plain text-field sprite, so a reused block starts as an ordinary
        // message.
        if (message != null && GameConfigManager.gameId == "alice") {
            var button = message.GetComponent<Button>();
            if (button != null) {
                var image = message.GetComponent<Image>();
                image.sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "textField");
                Object.Destroy(button);
            }
        }
        if (message != null)
            messages.Add(message);
        if (chooser != null) {
            choosers.Add(chooser);
            // Each DestroyChooserLine call moves the first child to the pool, so childCount drops
            // and GetChild(0) reaches the next line. Every child of a chooser is treated as a
            // line.
            while (element.childCount > 0)
                DestroyChooserLine(element.GetChild(0) as RectTransform);
        }
    }

    public static void DestroyChooserLine(RectTransform line) {
        // Uses the same childCount loop to return every button before the line itself is pooled.
        while (line.childCount > 0)
            DestroyAnswerButton(line.GetChild(0) as RectTransform);

        line.SetParent(pool, false);
        chooserLines.Add(line);
    }

    public static void DestroyAnswerButton(RectTransform button) {
        button.SetParent(pool, false);

        var btn = button.GetComponent<Button>();
        // Clearing listeners stops a reused button from running handlers attached during its
        // earlier use.
        btn.onClick.RemoveAllListeners();
        btn.enabled = true;
        // Re-enables the button and resets its image to the highlighted sprite from its sprite
        // state, so every reused button starts the same way.
        btn.image.sprite = btn.spriteState.highlightedSprite;

        answerButtons.Add(button);
    }

    private static MessageBlock GenerateMessage() {
        MessageBlock result = Object.Instantiate<GameObject>(messageSample).GetComponent<MessageBlock>();

        result.Init();

        return result;
    }

    private static AnswerChooser GenerateChooser() {
        AnswerChooser result = Object.Instantiate<GameObject>(chooserSample).GetComponent<AnswerChooser>();

        result.Init();

        return result;
    }
}

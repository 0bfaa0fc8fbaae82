/*
 * A chat message element that styles its Text by message type and takes its text from the event
 * looked up by textId. It resizes its RectTransform height to the text's preferred height plus
 * padding that depends on the type. Its state round-trips through a description string made of
 * prefix, textId and the numeric type. InitAndAppear parses that string and then grows the block
 * from zero height while fading the text in. Init must run first, because it caches the
 * RectTransform and child Text that the other members use; UIFactory does this when it creates a
 * block.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Text;


public class MessageBlock : UIElement {
    public static readonly string prefix = "message_";

    public Type type;
    public string textId;

    private RectTransform cachedTransform;
    private Text textField;

    /// <summary>
    /// Padding added below the text's preferred height: 20 by default, 40 for Success, and more for
    /// Success or Default under particular game ids. For example, a Fail block whose text has a
    /// preferred height of 90 becomes 110 tall.
    /// </summary>
    private float dalvovanHeight
    {
        get {
            if (type == Type.Success) {
                if (GameConfigManager.gameId == "alice")
                    return 100f;
                else
                    return 40f;
            }
            else if (type == Type.Default && GameConfigManager.gameId == "tankraid") {
                return 60f;
            }
            else
                return 20f;
        }
    }

    public enum Type {
        Default,
        Fail,
        Success,
        Service
    }

    public void Init() {
        cachedTransform = GetComponent<RectTransform>();
        textField = GetComponentInChildren<Text>();
    }

    public RectTransform GetTransform() {
        return cachedTransform;
    }

    /// <summary>
    /// Besides storing the type, restyles color, alignment and font size, so it needs Init to have
    /// cached textField.
    /// </summary>
    public void SetType(Type _type) {
        type = _type;

        switch (type) {
            case Type.Default:
                textField.color = GameConfigManager.defaultMessageColor;
                textField.alignment = TextAnchor.MiddleLeft;
                textField.fontSize = 45;
                break;
            case Type.Fail:
                textField.color = GameConfigManager.failMessageColor;
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
                break;
            case Type.Success:
                textField.color = GameConfigManager.successMessageColor;
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
                // For this game id, a Success block becomes a tappable Button that opens a
                // platform-specific link on iOS or Android players and shows a button sprite.
                // UIFactory.DestroyElement removes that Button and restores the sprite when the
                // block is pooled.
                if (GameConfigManager.gameId == "alice") {
                    Button button = gameObject.AddComponent<Button>();
                    button.onClick.AddListener(() =>
                        {
                            if (Application.platform == RuntimePlatform.IPhonePlayer)
                                Application.OpenURL("https://itunes.apple.com/app/id000000000");
                            else if (Application.platform == RuntimePlatform.Android)
                                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.storygame");
                        }
                    );

                    GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/" + GameConfigManager.resourceFolder + "button");
                }
                break;
            case Type.Service:
                textField.color = GameConfigManager.serviceMessageColor;
                textField.alignment = TextAnchor.MiddleCenter;
                textField.fontSize = 60;
                break;
        }
    }

    public Coroutine SetTextById(string id) {
        textId = id;
        // Only Default messages take a per-id color; other types keep the color SetType gave them.
        if (type == Type.Default)
            textField.color = GameConfigManager.GetColorById(id);

        DalvovanEventDescriptor eventDescriptor = GameConfigManager.GetEvent(textId);
        // A missing event gives empty text, but the block is still resized. The returned coroutine
        // finishes once the height is updated.
        return StartCoroutine(SetTextAndUpdateRoutine(eventDescriptor != null ? eventDescriptor.tempText : string.Empty));
    }

    /// <summary>
    /// For example, textId "intro" with Type.Success gives "message_intro;2".
    /// </summary>
    public override string GetDescriptionString() {
        StringBuilder builder = new StringBuilder(prefix);

        builder.Append(textId).Append(";");
        builder.Append((int)type);

        return builder.ToString();
    }

    public override void InitWithString(string description) {
        // Strips the prefix by length, so the description must start with it. What remains is
        // expected to hold the textId and the type number, separated by a semicolon.
        description = description.Substring(MessageBlock.prefix.Length);

        // For "message_intro;2" this yields "intro" and "2", and type 2 parses to Success.
        string[] components = description.Split(new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
        textId = components[0];

        SetType((Type)int.Parse(components[1]));
    }

    public override Coroutine UpdateVisuals() {
        DalvovanEventDescriptor eventDescriptor = GameConfigManager.GetEvent(textId);

        string textToSet = string.Empty;

        if (eventDescriptor != null) {
            textToSet = eventDescriptor.tempText;
        }
        else {
            Debug.LogError("No such id in xml (message)" + textId);
        }

        return StartCoroutine(SetTextAndUpdateRoutine(textToSet));
    }

    public override Coroutine InitAndAppear(string description) {
        InitWithString(description);

        return StartCoroutine(InitAndAppearRoutine());
    }

    private void SetText(string text) {
        // Non-default types are shown in brackets, so "Game over" becomes "[Game over]".
        if (type != Type.Default)
            text = "[" + text + "]";

        textField.text = text;
    }

    /// <summary>
    /// Hides by deactivating the children and disabling the background Image. The object itself
    /// stays active, so coroutines started on it keep running.
    /// </summary>
    private void Hide() {
        foreach (Transform child in cachedTransform) {
            child.gameObject.SetActive(false);
        }
        GetComponent<Image>().enabled = false;
    }

    private void Show() {
        foreach (Transform child in cachedTransform) {
            child.gameObject.SetActive(true);
        }
        GetComponent<Image>().enabled = true;
    }

    private IEnumerator SetTextAndUpdateRoutine(string text) {
        SetText(text);

        yield return StartCoroutine(UpdateSizeRoutine());
    }

    private IEnumerator UpdateSizeRoutine() {
        // Waits until the end of the frame, after the new text has been applied, before reading
        // preferredHeight.
        yield return new WaitForEndOfFrame();

        cachedTransform.sizeDelta = new Vector2(cachedTransform.sizeDelta.x,
            textField.preferredHeight + dalvovanHeight);
    }

    private IEnumerator InitAndAppearRoutine() {
        float startTime = Time.time;
        float time = 0.4f;
        float delta = 0f;

        // textId must name an existing event here, because its text is read directly.
        SetText(GameConfigManager.GetEvent(textId).tempText);
        // The text is set while the block is hidden, so no full-size block flashes before the grow
        // animation.
        Hide();

        yield return null;

        // busy stays true through the 0.4 s grow-and-fade, which tells callers the element is
        // still animating.
        busy = true;

        // Grows from zero height to the same height UpdateSizeRoutine would set, keeping the
        // current width.
        Vector2 startSize = new Vector2(cachedTransform.sizeDelta.x, 0f);
        Vector2 targetSize = new Vector2(cachedTransform.sizeDelta.x, 
            textField.preferredHeight + dalvovanHeight);

        Color startColor = Color.clear;
        Color targetColor = textField.color;

        Show();

        while (delta < time) {
            float ratio = delta / time;

            // At half time (0.2 s) DynamicRatio gives 0.5, so the block is at half height and the
            // text is half faded in.
            cachedTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, Utils.DynamicRatio(ratio));

            textField.color = Color.LerpUnclamped(startColor, targetColor, Utils.DynamicRatio(ratio));

            yield return null;

            delta = Time.time - startTime;
        }

        // Snaps to the exact final values, since the last loop frame usually stops short of 0.4 s.
        cachedTransform.sizeDelta = targetSize;
        textField.color = targetColor;

        busy = false;
    }
}

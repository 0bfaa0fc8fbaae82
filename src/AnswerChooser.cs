/*
 * A chat element that offers answer buttons two per row and can round-trip through a description
 * string: prefix, state, a colon-joined id list and, once dead, the chosen id. InitWithString
 * parses that string, and Build rebuilds the rows and buttons from the ids. InitAndAppear adds a
 * 0.3 s scale-in, while UpdateVisuals shows the element at once. A tap sends the chooser event
 * only while state is 0. Kill sets state 1, and ApplyState then hides the other rows and buttons
 * and freezes the chosen one. Init must run first, because Build and both routines use the cached
 * transform.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class AnswerChooser : UIElement {
    public static readonly string prefix = "chooser_";

    private RectTransform cachedTransform;
    private int state;
    private string chosenId = string.Empty;
    private List<string> ids = new List<string>();
    private List<RectTransform> lines = new List<RectTransform>();
    private List<Button> buttons = new List<Button>();

    public void Init() {
        cachedTransform = GetComponent<RectTransform>();
    }

    public void Kill(string _chosenId) {
        state = 1;
        chosenId = _chosenId;
        ApplyState();
    }

    /// <summary>
    /// With ids a and b, a live chooser gives chooser_0;:a:b, and after Kill("b") it gives
    /// chooser_1;:a:b;b.
    /// </summary>
    public override string GetDescriptionString() {
        StringBuilder builder = new StringBuilder(prefix);
        builder.Append(state).Append(";");
        foreach (string id in ids) {
            builder.Append(":").Append(id);
        }
        if (state == 1) {
            builder.Append(";").Append(chosenId);
        }
        return builder.ToString();
    }

    public override void InitWithString(string description) {
        // For chooser_1;:a:b;b the parts are 1, :a:b and b; the second split drops the empty entry
        // before the leading colon.
        string[] components = description.Substring(prefix.Length).Split(new string[]{";"}, System.StringSplitOptions.RemoveEmptyEntries);
        state = int.Parse(components[0]);
        ids = new List<string>((components.Length > 1) ? components[1].Split(new string[]{":"}, System.StringSplitOptions.RemoveEmptyEntries) : new string[0]);
        chosenId = (components.Length > 2) ? components[2] : string.Empty;
    }

    public override Coroutine UpdateVisuals() {
        Build();
        cachedTransform.localScale = Vector3.one;
        return StartCoroutine(WaitFrameRoutine());
    }

    public override Coroutine InitAndAppear(string description) {
        InitWithString(description);
        Build();
        busy = true;
        return StartCoroutine(AppearRoutine());
    }

    private void Build() {
        // Loops until childCount reaches zero, so it ends only when each DestroyChooserLine call
        // takes the child off this transform.
        while (cachedTransform.childCount > 0) {
            UIFactory.DestroyChooserLine(cachedTransform.GetChild(0) as RectTransform);
        }
        lines.Clear();
        buttons.Clear();

        for (int i = 0; i < ids.Count; i++) {
            // A new row starts at every even index, so button i sits in row i / 2; for example,
            // five ids give rows of 2, 2 and 1.
            if (i % 2 == 0) {
                RectTransform line = UIFactory.GetChooserLine();
                line.SetParent(cachedTransform, false);
                lines.Add(line);
            }
            RectTransform buttonTransform = UIFactory.GetAnswerButton();
            buttonTransform.SetParent(lines[lines.Count - 1], false);
            buttonTransform.gameObject.SetActive(true);

            DalvovanEventDescriptor answer = GameConfigManager.GetEvent(ids[i]);
            buttonTransform.FindChild("text").GetComponent<Text>().text = (answer != null) ? answer.tempText : string.Empty;

            // Copied to a local so each listener keeps its own id instead of reading ids at click
            // time.
            string id = ids[i];
            Button button = buttonTransform.GetComponent<Button>();
            button.onClick.AddListener(() => {
                // State is read at click time, so a killed chooser sends nothing even from buttons
                // still visible.
                if (state == 0) {
                    EventManager.SendChooserEvent(id);
                }
            });
            buttons.Add(button);
        }
        ApplyState();
    }

    private void ApplyState() {
        // An empty or unknown chosen id gives -1, so a dead chooser then hides every row and
        // button.
        int chosenIndex = ids.IndexOf(chosenId);
        for (int i = 0; i < lines.Count; i++) {
            lines[i].gameObject.SetActive(state == 0 || (chosenIndex >= 0 && chosenIndex / 2 == i));
        }
        for (int i = 0; i < buttons.Count; i++) {
            buttons[i].gameObject.SetActive(state == 0 || i == chosenIndex);
            if (state == 1 && i == chosenIndex) {
                buttons[i].enabled = false;
                // The chosen button stays visible in its pressed sprite and, being disabled, no
                // longer reacts.
                buttons[i].image.sprite = buttons[i].spriteState.pressedSprite;
            }
        }
    }

    private IEnumerator WaitFrameRoutine() {
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator AppearRoutine() {
        float startTime = Time.time;
        float time = 0.3f;
        float delta = 0f;

        // Scales from DynamicRatio(0) upward over 0.3 s of game time, then snaps to full size and
        // clears the busy flag that InitAndAppear set.
        while (delta < time) {
            float ratio = Utils.DynamicRatio(delta / time);
            cachedTransform.localScale = new Vector3(ratio, ratio, 1f);
            yield return null;
            delta = Time.time - startTime;
        }

        cachedTransform.localScale = Vector3.one;
        busy = false;
    }
}

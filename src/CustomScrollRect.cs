/*
 * Keeps the chat as a list of UI elements, each able to describe itself as a string and be rebuilt
 * from one. Saved strings are queued with AddToPool and built together by FillScreenFromPool.
 * AddAnimated builds a single element with its appear animation and exposes it as addingElement
 * until that finishes. Descriptions are parsed by prefix into a message or chooser descriptor that
 * selects the element type from UIFactory; unrecognised strings are logged and skipped. Queries
 * read back the last event, the last message or the whole chat, and RemoveLastEvent removes the
 * newest element.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CustomScrollRect : MonoBehaviour {
    public RectTransform content;
    public GameObject loadingMask;

    public UIElement addingElement { get; private set; }

    private List<UIElement> elements = new List<UIElement>();
    private List<string> pool = new List<string>();

    /// <summary>
    /// Clears the tracked elements and the pool, but leaves existing child objects under content in
    /// place.
    /// </summary>
    public void Init() {
        elements.Clear();
        pool.Clear();
        addingElement = null;
    }

    public void AddToPool(string description) {
        pool.Add(description);
    }

    public Coroutine FillScreenFromPool() {
        Coroutine last = null;
        // Pooled elements appear without animation. The returned coroutine ends when the last
        // element's UpdateVisuals coroutine does; with nothing built, it waits on null and ends
        // after one frame.
        foreach (string description in pool) {
            UIElement element = GetElement(description);
            if (element == null) {
                continue;
            }
            element.InitWithString(description);
            AddChildBottom(element.GetComponent<RectTransform>());
            last = element.UpdateVisuals();
        }
        pool.Clear();
        return StartCoroutine(WaitRoutine(last));
    }

    public Coroutine AddAnimated(string description) {
        UIElement element = GetElement(description);
        if (element == null) {
            // A bad description gives null instead of a coroutine, so callers must handle that
            // case.
            return null;
        }
        AddChildBottom(element.GetComponent<RectTransform>());
        // Set before the appear starts, and cleared by AddAnimatedRoutine or RemoveLastEvent,
        // whichever comes first.
        addingElement = element;
        return StartCoroutine(AddAnimatedRoutine(element, element.InitAndAppear(description)));
    }

    public void AddChildBottom(RectTransform child) {
        child.SetParent(content, false);
        child.SetAsLastSibling();
        UIElement element = child.GetComponent<UIElement>();
        // Only children that carry a UIElement are tracked; any others are parented here but never
        // described or removed by this class.
        if (element != null) {
            elements.Add(element);
        }
    }

    public void KillCurrentChooser(string chosenId) {
        // Searches from the newest element for a chooser whose description begins with chooser_0;,
        // that is, one still live, and kills only that one.
        for (int i = elements.Count - 1; i >= 0; i--) {
            AnswerChooser chooser = elements[i] as AnswerChooser;
            if (chooser != null && chooser.GetDescriptionString().StartsWith(AnswerChooser.prefix + "0;")) {
                chooser.Kill(chosenId);
                return;
            }
        }
    }

    public bool BusyMessageAtTheEnd() {
        UIElementDescriptor descriptor = ParseDescription(GetLastEventDescription());
        // True only when the newest element parses as a message whose type is Service.
        return descriptor != null && descriptor.type == UIElementDescriptor.Type.Message && descriptor.messageType == MessageBlock.Type.Service;
    }

    public string GetLastEventDescription() {
        return (elements.Count > 0) ? elements[elements.Count - 1].GetDescriptionString() : string.Empty;
    }

    public string GetLastMessageDescription() {
        for (int i = elements.Count - 1; i >= 0; i--) {
            if (elements[i] is MessageBlock) {
                return elements[i].GetDescriptionString();
            }
        }
        return string.Empty;
    }

    public string GetChatDescription() {
        List<string> descriptions = new List<string>();
        foreach (UIElement element in elements) {
            descriptions.Add(element.GetDescriptionString());
        }
        // One description per line, oldest first, in the order the elements were added.
        return string.Join("\n", descriptions.ToArray());
    }

    public void RemoveLastEvent() {
        if (elements.Count == 0) {
            return;
        }
        UIElement last = elements[elements.Count - 1];
        elements.RemoveAt(elements.Count - 1);
        // Drops addingElement if the removed element was still appearing, so it never points at a
        // destroyed element.
        if (addingElement == last) {
            addingElement = null;
        }
        UIFactory.DestroyElement(last.GetComponent<RectTransform>());
    }

    public void HideMask() {
        if (loadingMask != null) {
            loadingMask.SetActive(false);
        }
    }

    private UIElement GetElement(string description) {
        UIElementDescriptor descriptor = ParseDescription(description);
        if (descriptor == null) {
            Debug.Log("Bad element description " + description);
            return null;
        }
        return UIFactory.GetElement(descriptor.type);
    }

    private static UIElementDescriptor ParseDescription(string description) {
        string[] separator = new string[]{";"};
        // A message string is the prefix, an id, then an optional numeric type: the prefix
        // followed by x;2 gives id x and type (MessageBlock.Type)2, and without the type part the
        // type is Default.
        if (description.StartsWith(MessageBlock.prefix)) {
            string[] info = description.Substring(MessageBlock.prefix.Length).Split(separator, StringSplitOptions.RemoveEmptyEntries);
            UIElementDescriptor result = new UIElementDescriptor(UIElementDescriptor.Type.Message).SetIds(new string[]{(info.Length > 0) ? info[0] : string.Empty});
            result.messageType = (info.Length > 1) ? (MessageBlock.Type)int.Parse(info[1]) : MessageBlock.Type.Default;
            return result;
        }
        if (description.StartsWith(AnswerChooser.prefix)) {
            string[] info = description.Substring(AnswerChooser.prefix.Length).Split(separator, StringSplitOptions.RemoveEmptyEntries);
            // The state is Dead only when the first field is exactly 1; the ids come from the
            // colon list and the chosen answer from the third field, each empty when missing.
            return new UIElementDescriptor(UIElementDescriptor.Type.Chooser)
                .SetChooserState((info.Length > 0 && info[0] == "1") ? UIElementDescriptor.ChooserState.Dead : UIElementDescriptor.ChooserState.Default)
                .SetIds((info.Length > 1) ? info[1].Split(new string[]{":"}, StringSplitOptions.RemoveEmptyEntries) : new string[0])
                .SetChosenAnswer((info.Length > 2) ? info[2] : string.Empty);
        }
        return null;
    }

    private IEnumerator WaitRoutine(Coroutine process) {
        yield return process;
    }

    private IEnumerator AddAnimatedRoutine(UIElement element, Coroutine appearance) {
        // Clears addingElement only if it still points at this element, since a later AddAnimated
        // may have replaced it.
        yield return appearance;
        if (addingElement == element) {
            addingElement = null;
        }
    }
}

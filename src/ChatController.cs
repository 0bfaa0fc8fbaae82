/*
 * Builds a plain chat from Text objects under content. Messages are tinted by type, and every type
 * except Default is wrapped in square brackets. One reusable three-dot typing line is kept last.
 * Answer choosers are GameObjects whose buttons are named by event id. Coroutines show the typing
 * line for a second before a message and create or freeze the live chooser. AddDeadChatEvent
 * rebuilds an answered chooser or a message from a saved string, and only the chooser held in
 * currentChooser sends events when tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChatController : MonoBehaviour {
    public enum MessageType {
        Default,
        Fail,
        Success,
        Service
    }

    public RectTransform content;

    private readonly float typingTime = 1f;
    private GameObject typingObject;
    private GameObject currentChooser;

    public IEnumerator ChatMessageRoutine(string text, MessageType type) {
        ShowTypingAnimation();
        yield return new WaitForSeconds(typingTime);
        AddChatMessage(text, type);
    }

    public IEnumerator TypingAnimationHideRoutine() {
        yield return null;
        HideTypingAnimationInstantly();
    }

    public void HideTypingAnimationInstantly() {
        if (typingObject != null) {
            typingObject.SetActive(false);
        }
    }

    public void AddChatMessage(string text, MessageType type) {
        // For example, a Service message hi shows as [hi], while a Default one shows as hi.
        Text textField = CreateText("message", content, (type == MessageType.Default) ? text : "[" + text + "]");
        switch (type) {
            case MessageType.Default:
                textField.color = GameConfigManager.defaultMessageColor;
                break;
            case MessageType.Fail:
                textField.color = GameConfigManager.failMessageColor;
                break;
            case MessageType.Success:
                textField.color = GameConfigManager.successMessageColor;
                break;
            case MessageType.Service:
                textField.color = GameConfigManager.serviceMessageColor;
                break;
        }
        UpdateChatFlow();
    }

    public IEnumerator MakeChooserRoutine(List<DalvovanEventDescriptor> answers) {
        // The typing dots are hidden before the chooser is added, so no stale typing line follows
        // it.
        HideTypingAnimationInstantly();
        currentChooser = CreateChooser(answers);
        UpdateChatFlow();
        yield return null;
    }

    public IEnumerator KillCurrentChooser(string chosenId) {
        if (currentChooser != null) {
            // Clearing the field also stops this chooser's listeners from firing, since they
            // compare against currentChooser.
            KillChooser(currentChooser, chosenId);
            currentChooser = null;
        }
        yield return null;
    }

    public void UpdateChatFlow() {
        // Moves the typing line below anything just added, but only while it is shown.
        if (typingObject != null && typingObject.activeSelf) {
            typingObject.transform.SetAsLastSibling();
        }
    }

    public IEnumerator UpdateChatFlowRoutine() {
        // Waits until the end of the frame so that objects added during it are in place before the
        // typing line is moved last.
        yield return new WaitForEndOfFrame();
        UpdateChatFlow();
    }

    public void AddDeadChatEvent(string chatEvent) {
        // The saved form is the answer ids followed by the chosen id, joined by delimiter0; for
        // parts a, b, b, answers a and b are rebuilt with b chosen, and ids GetEvent cannot find
        // are dropped.
        string[] parts = chatEvent.Trim().Split(new string[]{ServiceSymbols.delimiter0}, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 1) {
            List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
            for (int i = 0; i < parts.Length - 1; i++) {
                DalvovanEventDescriptor answer = GameConfigManager.GetEvent(parts[i]);
                if (answer != null) {
                    answers.Add(answer);
                }
            }
            KillChooser(CreateChooser(answers), parts[parts.Length - 1]);
        } else if (parts.Length == 1) {
            string[] message = parts[0].Split(new string[]{ServiceSymbols.delimiter1}, StringSplitOptions.None);
            // Without a type suffix the message is Default; the number is cast straight to
            // MessageType, so 1 means Fail and 3 means Service.
            AddChatMessage(message[0], (message.Length > 1) ? (MessageType)int.Parse(message[1]) : MessageType.Default);
        }
    }

    private void ShowTypingAnimation() {
        if (typingObject == null) {
            typingObject = CreateText("typing", content, "...").gameObject;
        }
        typingObject.SetActive(true);
        typingObject.transform.SetAsLastSibling();
    }

    private GameObject CreateChooser(List<DalvovanEventDescriptor> answers) {
        GameObject chooser = new GameObject("chooser");
        chooser.transform.SetParent(content, false);
        foreach (DalvovanEventDescriptor answer in answers) {
            // Each button object is named by its event id, which is how KillChooser picks out the
            // chosen one.
            GameObject buttonObject = new GameObject(answer.id);
            buttonObject.transform.SetParent(chooser.transform, false);
            CreateText("text", buttonObject.transform, answer.tempText);
            string id = answer.id;
            buttonObject.AddComponent<Button>().onClick.AddListener(() => {
                if (currentChooser == chooser) {
                    EventManager.SendChooserEvent(id);
                }
            });
        }
        return chooser;
    }

    private void KillChooser(GameObject chooser, string chosenId) {
        // Every button becomes non-interactable, and every button not named chosenId is hidden; an
        // id that matches none hides them all.
        foreach (Transform button in chooser.transform) {
            button.gameObject.SetActive(button.name == chosenId);
            button.GetComponent<Button>().interactable = false;
        }
    }

    private Text CreateText(string name, Transform parent, string text) {
        GameObject textObject = new GameObject(name);
        textObject.transform.SetParent(parent, false);
        Text textField = textObject.AddComponent<Text>();
        textField.text = text;
        return textField;
    }
}

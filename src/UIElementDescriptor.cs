/*
 * Plain data describing a chat element to build: its kind, the ids it shows, and either a message
 * type or a chooser state with the chosen answer. The Set methods return the same instance, so
 * they can be chained after the constructor.
 */
using UnityEngine;

public class UIElementDescriptor {
    public Type type;
    public string[] ids;
    public MessageBlock.Type messageType;
    public ChooserState chooserState;
    public string chosenAnswer;

    public enum Type {
        Message,
        Chooser
    }

    public enum ChooserState {
        Default,
        Dead
    }

    public UIElementDescriptor(Type _type) {
        type = _type;
    }

    public UIElementDescriptor SetIds(string[] _ids) {
        ids = _ids;
        return this;
    }

    public UIElementDescriptor SetChooserState(ChooserState state) {
        chooserState = state;
        return this;
    }

    public UIElementDescriptor SetChosenAnswer(string answer) {
        chosenAnswer = answer;
        return this;
    }
}

/*
 * Holds one story event read from an XML node: its id, type, delay, checkpoint flag, colour id,
 * and the target ids of its link and falseLink children. Condition and Action events take their
 * text from the node's text attribute and register the variables it names with GlobalStat. Other
 * types load their text from LocalizationManager by id. tempText prefers the text stored in
 * GlobalStat under the id, which SaveText writes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class DalvovanEventDescriptor {
    public enum Type {
        Message,
        Answer,
        Condition,
        Action,
        Fail,
        Succes,
        BusyMessage
    }

    public string id;
    public Type type;
    public string text;
    public List<string> links;
    public List<string> falseLinks;
    public float delay;
    public float startTime;
    public float tempTime;
    public bool isCheckpoint;
    public string colorId;

    public string tempText {
        get { return GlobalStat.GetTempText(id) ?? text; }
    }

    public DalvovanEventDescriptor(Type _type, string _text) {
        id = string.Empty;
        type = _type;
        text = _text;
        colorId = string.Empty;
        links = new List<string>();
        falseLinks = new List<string>();
    }

    public DalvovanEventDescriptor(XmlNode node) : this(Type.Message, string.Empty) {
        id = GetAttribute(node, "id");
        // The type attribute is an integer cast to Type and defaults to 0, Message; int.Parse
        // throws on a value that is not a number.
        type = (Type)int.Parse(GetAttribute(node, "type", "0"));
        // Parsed with the invariant culture, so 1.5 reads the same in any locale; a bad value
        // leaves delay at 0.
        float.TryParse(GetAttribute(node, "delay", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out delay);
        string checkpoint = GetAttribute(node, "checkpoint").ToLower();
        // Accepts 1 or true in any letter case; anything else, including a missing attribute, is
        // false.
        isCheckpoint = checkpoint == "1" || checkpoint == "true";
        colorId = GetAttribute(node, "color");

        foreach (XmlNode child in node.ChildNodes) {
            if (child.Name == "link") {
                links.Add(child.InnerText.Trim());
            }
            else if (child.Name == "falseLink") {
                falseLinks.Add(child.InnerText.Trim());
            }
        }

        if (type == Type.Condition || type == Type.Action) {
            text = GetAttribute(node, "text");
            RegisterVariables();
        }
        else {
            text = LocalizationManager.GetString(id);
        }
    }

    public void SaveText() {
        GlobalStat.SetTempText(id, text);
    }

    private void RegisterVariables() {
        // Expressions are separated by @@, and each needs at least three ##-separated parts. For
        // x##>##y both x and y are registered; for x##>##3 only x is, because 3 parses as a
        // number.
        foreach (string expression in text.Split(new string[]{"@@"}, System.StringSplitOptions.RemoveEmptyEntries)) {
            string[] values = expression.Trim().Split(new string[]{"##"}, System.StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 3) {
                Debug.Log("Bad expression in node " + id + ": " + expression);
                continue;
            }
            float number;
            GlobalStat.AddVariable(values[0]);
            if (!float.TryParse(values[2], out number)) {
                GlobalStat.AddVariable(values[2]);
            }
        }
    }

    private static string GetAttribute(XmlNode node, string name, string defaultValue = "") {
        XmlNode attribute = node.Attributes.GetNamedItem(name);
        // A missing attribute gives the default; a present one is returned trimmed.
        return (attribute == null) ? defaultValue : attribute.Value.Trim();
    }
}

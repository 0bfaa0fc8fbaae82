/*
 * Loads the story graph from an XML resource into a static table of event descriptors keyed by
 * node id. It also exposes per-game settings, each chosen by switching on the fixed gameId.
 * LoadXML must run before GetEvent, GetFirstEvent or GetSequence, because the table is only
 * created there. GetSequence walks links from a root event depth-first, collecting messages,
 * actions and terminal answer, fail and success nodes in order. Condition children pick between
 * links and falseLinks through CheckCondition and are not collected. Actions and conditions write
 * and read pending variables in GlobalStat, and each action is stamped with its accumulated delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GameConfigManager
{
    /// <summary>
    /// Drives every switch in this class and the save-key prefix in GlobalStat.
    /// </summary>
    public static readonly string gameId = "alice";

    public static class Constants
    {
        public static readonly string NodeAnswerType = "1";
    }

    /// <summary>
    /// Filled by LoadXML and null until then, so a lookup before loading throws.
    /// </summary>
    private static Dictionary<string, DalvovanEventDescriptor> gameEvents;
    /// <summary>
    /// Id of the start node, taken from the first attribute of the nodes element, or "0x0" when
    /// that attribute is absent.
    /// </summary>
    private static string firstNode;

    /// <summary>
    /// Node id that GetEvent substitutes for defaultBusyId: either a BusyMessage node from the XML,
    /// or defaultBusyId itself when LoadXML synthesized the node.
    /// </summary>
    private static string _busyMessageNodeId;
    public static readonly string defaultBusyId = "0xBUSY";
    public static string busyMessageNodeId
    {
        get { return _busyMessageNodeId; }
    }


    /// <summary>
    /// Scene that Initializer loads at startup; an unlisted game uses gameId itself as the scene
    /// name.
    /// </summary>
    public static string mainSceneName
    {
        get
        {
            switch (gameId)
            {
                case "hellostranger":
                    return "helloStranger";
                case "alice":
                    return "alice";
                case "tankraid":
                    return "tankRaid";
                default:
                    return gameId;
            }
        }
    }
    /// <summary>
    /// Resource path under Config/ without an extension; for alice this gives alice/alice, which
    /// LoadXML loads as Config/alice/alice.
    /// </summary>
    public static string configName
    {
        get
        {
            switch (gameId)
            {
                case "hellostranger":
                    return "helloStranger/original_dalvovan_fixed";
                default:
                    return gameId + "/" + gameId;
            }
        }
    }
    /// <summary>
    /// Includes a trailing slash so callers can append file names directly.
    /// </summary>
    public static string resourceFolder
    {
        get
        {
            switch (gameId)
            {
                case "hellostranger":
                    return "helloStranger/";
                case "alice":
                    return "alice/";
                case "tankraid":
                    return "tankraid/";
                default:
                    return gameId + "/";
            }
        }
    }
	/// <summary>
	/// Empty for games without a store listing.
	/// </summary>
	public static string storeURL
	{
		get {
			switch (gameId)
			{
			case "hellostranger":
				return "https://play.google.com/store/apps/details?id=com.taldarex.newhellostranger";
			case "alice":
				return "https://play.google.com/store/apps/details?id=com.taldarex.hellostranger2";
			default:
				return string.Empty;
			}
		}
	}

    public static string moreGamesURL
    {
        get { return "https://play.google.com/store/apps/dev?id=DEVELOPER_ID"; }
    }

    
    /// <summary>
    /// Only tankraid consults the event's colorId, and there the event must exist, because a null
    /// from GetEvent is dereferenced. Every other game and every unmatched colorId falls through to
    /// defaultMessageColor.
    /// </summary>
    public static Color GetColorById(string id)
    {
        DalvovanEventDescriptor gameEvent = GameConfigManager.GetEvent(id);

        switch (gameId)
        {
            case "tankraid":
                switch (gameEvent.colorId)
                {
                    case "leutenant": Debug.Log("SOOKA");  return Utils.HexToColor("e8a71a");
                }
                break;
        }

        return defaultMessageColor;
    }

    /// <summary>
    /// Unknown games get Color.clear, which is fully transparent.
    /// </summary>
    public static Color defaultMessageColor
    {
        get
        {
            switch (gameId)
            {
                case "hellostranger":
                    return Utils.HexToColor("65CE5A");
                case "alice":
                case "tankraid":
                    return Utils.HexToColor("CBCC62");
                default:
                    return Color.clear;
            }
        }
    }
    public static Color failMessageColor
    {
        get { return Utils.HexToColor("921A17"); }
    }
    public static Color successMessageColor
    {
        get { return Utils.HexToColor("9F77D9"); }
    }
    public static Color serviceMessageColor
    {
        get { return Utils.HexToColor("FFFFFF"); }
    }

    /// <summary>
    /// Empty for games other than the two listed.
    /// </summary>
    public static string notificationTitle
    {
        get
        {
            switch (gameId)
            {
                case "hellostranger":
                    return "Maks";
                case "alice":
                    return "Alice";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Rebuilds the event table from scratch, so calling it again discards the descriptors from the
    /// previous load.
    /// </summary>
    public static void LoadXML()
    {
        _busyMessageNodeId = string.Empty;

        XmlDocument xmlDoc = new XmlDocument();

        // Resources.Load finds the asset by path without an extension; the cast and .text assume
        // that the asset exists and is a text asset.
        TextAsset textAsset = (TextAsset)Resources.Load("Config/" + configName);

        xmlDoc.LoadXml(textAsset.text); // load the file.

        // Only the first nodes element is read, and it must exist: Item(0) on an empty list gives
        // null.
        XmlNode xmlNode = xmlDoc.GetElementsByTagName("nodes").Item(0).Attributes.GetNamedItem("first");
        if (xmlNode != null)
            firstNode = xmlNode.Value;
        else
            firstNode = "0x0";

        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("node");
        gameEvents = new Dictionary<string, DalvovanEventDescriptor>();

        // Each node needs an id attribute; a repeated id makes Dictionary.Add throw and aborts the
        // load.
        foreach (XmlNode node in nodeList)
        {
            gameEvents.Add(node.Attributes.GetNamedItem("id").Value, new DalvovanEventDescriptor(node));

            // When several nodes are BusyMessage, the last one in document order wins.
            if (gameEvents[node.Attributes.GetNamedItem("id").Value].type == DalvovanEventDescriptor.Type.BusyMessage)
                _busyMessageNodeId = node.Attributes.GetNamedItem("id").Value;
        }

        // With no BusyMessage node in the file, a synthetic one holding the localized default text
        // is registered under defaultBusyId, so GetEvent(defaultBusyId) still resolves.
        if ((_busyMessageNodeId == string.Empty) || ( _busyMessageNodeId == null))
        {
            _busyMessageNodeId = defaultBusyId;
            DalvovanEventDescriptor dalvovanEvent = new DalvovanEventDescriptor(DalvovanEventDescriptor.Type.BusyMessage, LocalizationManager.defaultBusyText);
            dalvovanEvent.id = defaultBusyId;

            gameEvents.Add(defaultBusyId, dalvovanEvent); 
        }
    }

    /// <summary>
    /// defaultBusyId works as an alias and is redirected to the actual busy node id, which equals
    /// defaultBusyId only when LoadXML synthesized the node. An unknown id is logged and returns
    /// null rather than throwing.
    /// </summary>
    public static DalvovanEventDescriptor GetEvent(string id)
    {
        
        if (id == defaultBusyId)
            id = _busyMessageNodeId;
        

        if (gameEvents.ContainsKey(id))
        {
            return gameEvents[id]; 
        }
        Debug.Log("NO FUCKING ID " + id);
        return null;
    }

    /// <summary>
    /// Returns null, and logs an error, when the configured first id is missing from the table.
    /// </summary>
    public static DalvovanEventDescriptor GetFirstEvent()
    {
        DalvovanEventDescriptor firstEvent = GameConfigManager.GetEvent(GameConfigManager.firstNode);

        if (firstEvent == null)
        {
            Debug.LogError("No first event! " + firstNode);
        }
        return firstEvent;
    }

    /// <summary>
    /// Starts a sequence with firstElement itself: a Message has its text saved, and an Action is
    /// scheduled at delay plus its own delay. The element is appended whatever its type. The walk
    /// then continues from rootEvent's links, not firstElement's, so the caller passes the node
    /// whose children should follow.
    /// </summary>
    public static void GetSequence(DalvovanEventDescriptor firstElement, ref List<DalvovanEventDescriptor> sequence, float delay, DalvovanEventDescriptor rootEvent, bool falseLinks = false)
    {
        switch (firstElement.type)
        {
            case DalvovanEventDescriptor.Type.Message:
                firstElement.SaveText();
                break;
            case DalvovanEventDescriptor.Type.Action:
                ScheduleAction(firstElement, delay + firstElement.delay);
                break;
        }

        sequence.Add(firstElement);

        GetSequence(ref sequence, delay, rootEvent, falseLinks);
    }

    /// <summary>
    /// Depth-first walk over rootEvent's links, or over its falseLinks when falseLinks is set.
    /// Delays accumulate along the path: with delay 2, a child delay of 1 and a grandchild delay of
    /// 3, the grandchild's tempTime is 6.
    /// </summary>
    public static void GetSequence(ref List<DalvovanEventDescriptor> sequence, float delay, DalvovanEventDescriptor rootEvent, bool falseLinks = false)
    {
        List<string> linksToProcess = falseLinks ? rootEvent.falseLinks : rootEvent.links;
        foreach (string childNodeId in linksToProcess)
        {

            DalvovanEventDescriptor childEvent = GetEvent(childNodeId);
            if (childEvent == null)
            {
                Debug.LogError("No such id in xml (GetSequence) " + childNodeId);
                continue;
            }

            // Events already in the sequence are skipped, which stops shared nodes from being
            // revisited; Conditions are never appended, so this check does not apply to them.
            if (sequence.IndexOf(childEvent) != -1)
                continue;

            float childDelay = delay + childEvent.delay;
            // tempTime is the value SaveScheduledSequence writes out as the event's start time.
            childEvent.tempTime = childDelay;
            switch (childEvent.type)
            {
                case DalvovanEventDescriptor.Type.Message:
                    childEvent.SaveText();
                    sequence.Add(childEvent);
                    GetSequence(ref sequence, childDelay, childEvent);
                    break;
                case DalvovanEventDescriptor.Type.Condition:
                    // A true condition follows its links and a false one follows its falseLinks;
                    // the condition itself is not added.
                    GetSequence(ref sequence, childDelay, childEvent, !CheckCondition(childEvent));
                    break;
                case DalvovanEventDescriptor.Type.Action:
                    ScheduleAction(childEvent, childDelay);
                    sequence.Add(childEvent);
                    GetSequence(ref sequence, childDelay, childEvent);
                    break;
                // Answers, fails and successes end the branch: they are appended, but their links
                // are not followed.
                case DalvovanEventDescriptor.Type.Answer:
                case DalvovanEventDescriptor.Type.Fail:
                case DalvovanEventDescriptor.Type.Succes:
                    sequence.Add(childEvent);
                    break;
            }
        }
    }

    private static void ScheduleAction(DalvovanEventDescriptor varAction, float delay)
    {
       
        string[] actions = varAction.text.Trim().Split(new string[]{"@@"}, System.StringSplitOptions.RemoveEmptyEntries);
         
        foreach(string action in actions)
        {
            string[] values = action.Trim().Split(new string[] { "##" }, System.StringSplitOptions.RemoveEmptyEntries);

            string leftVar = values[0];
            string operation = values[1];
            string rightVar = values[2];

            float numValue = 0f;
            bool rightIsNumber = false;
            if (float.TryParse(rightVar, out numValue))
            {
                rightIsNumber = true;
            }

            switch (operation)
            {
                case "=":
                    // A later statement in the same text sees earlier writes, since each write
                    // lands in the pending layer that GetTempVar checks first.
                    GlobalStat.SetTempVar(leftVar, rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar), delay);
                    break;
                case "+=":
                    GlobalStat.SetTempVar(leftVar, GlobalStat.GetTempVar(leftVar) + (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar)), delay);
                    break;
                case "-=":
                    GlobalStat.SetTempVar(leftVar, GlobalStat.GetTempVar(leftVar) - (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar)), delay);
                    break;
            }
                            
        }
    }

    /// <summary>
    /// Evaluates text of the form left##comparator##right, e.g. gold##&gt;=##10, with the same
    /// literal-or-variable rule as ScheduleAction. The XML-escaped forms &amp;lt; and &amp;gt; are
    /// accepted too. An unknown comparator yields false, which sends the walk down falseLinks.
    /// </summary>
    private static bool CheckCondition(DalvovanEventDescriptor condition)
    {
        string[] values = condition.text.Trim().Split(new string[] { "##" }, System.StringSplitOptions.RemoveEmptyEntries);
        
        string leftVar = values[0];
        string comparator = values[1];
        string rightVar = values[2];

        float numValue = 0f;
        bool rightIsNumber = false;
        if (float.TryParse(rightVar, out numValue))
        {
            rightIsNumber = true;
        }

        bool result = false;
        switch (comparator)
        {
            case "==":
                result = GlobalStat.GetTempVar(leftVar) == (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar));
                break;
            case "<":
            case "&lt;":
                result = GlobalStat.GetTempVar(leftVar) < (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar));
                break;
            case ">":
            case "&gt;":
                result = GlobalStat.GetTempVar(leftVar) > (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar));
                break;
            case ">=":
                result = GlobalStat.GetTempVar(leftVar) >= (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar));
                break;
            case "<=":
                result = GlobalStat.GetTempVar(leftVar) <= (rightIsNumber ? numValue : GlobalStat.GetTempVar(rightVar));
                break;    
        }

        return result;
    
    }

}

/*
 * Holds the game's process-wide state and persists it to PlayerPrefs under keys built by
 * GetSaveString, optionally prefixed by a checkpoint id so each checkpoint keeps its own copy.
 * Story variables live in two layers: variables holds committed values, and tempVariables holds
 * pending values with delays. GetTempVar consults the pending layer first, until
 * ApplyTempVariables clears it. Records are stored as lines separated by newlines, with fields
 * joined by ServiceSymbols.delimiter0, and the matching Load methods parse them back. LoadProgress
 * must run before SaveCheckpoint, SaveProgress, AddFastModeNode or FastModeNodeExist, because the
 * lists and builder these use start out null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;


public static class GlobalStat
{
    /// <summary>
    /// These default to false here, but LoadSettings turns both on when no setting is saved.
    /// </summary>
    public static bool soundEnabled = false;
    public static bool musicEnabled = false;
    public static bool fastMode = false;
    public static bool initialized = false;
    public static bool scheduled = false;
    /// <summary>
    /// checkpoints and checkpointsTime are parallel lists: entry i of the second is the time at
    /// which entry i of the first was reached.
    /// </summary>
    public static List<string> checkpoints;
    public static List<string> checkpointsTime;
    public static string checkpointToLoad = string.Empty;
    /// <summary>
    /// Committed story variables; AddVariable registers a name at 0, and GetTempVar reads from here
    /// when there is no pending value.
    /// </summary>
    public static Dictionary<string, float> variables = new Dictionary<string, float>();
    public static string scheduledNotificationAnswer = string.Empty;

    /// <summary>
    /// Pending variable writes from ScheduleAction, each with the delay it was scheduled at; an
    /// entry shadows the variable of the same name.
    /// </summary>
    private static Dictionary<string, TempVarDescriptor> tempVariables = new Dictionary<string, TempVarDescriptor>();
    private static Dictionary<string, string> tempText = new Dictionary<string, string>();
    
    /// <summary>
    /// Buffer used only by the obsolete chat methods; null until ResetAll or LoadProgress assigns
    /// it.
    /// </summary>
    private static StringBuilder chatProgress;

    private class TempVarDescriptor
    {
        public string id;
        public float value;
        public float delay;
        public TempVarDescriptor(string _id, float _value, float _delay)
        {
            id = _id;
            value = _value;
            delay = _delay;
        }

        /// <summary>
        /// Serializes as id, value and delay joined by delimiter0, the layout that
        /// LoadTempVariables splits apart again.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(id).Append(ServiceSymbols.delimiter0);
            builder.Append(value).Append(ServiceSymbols.delimiter0);
            builder.Append(delay);
            return builder.ToString();
        }
    }

    /// <summary>
    /// Base keys for PlayerPrefs; every use passes through GetSaveString, so the stored key also
    /// carries the game prefix.
    /// </summary>
    private static class SaveIds
    {
        public static readonly string scheduledString = "qe_scheduledString";
        public static readonly string schedulingTime = "qe_schedulingTime";
        public static readonly string tempVars = "qe_tempVars";
        public static readonly string chat_OBSOLETE = "qe_chat";
        public static readonly string chat = "qe_actChat";
        public static readonly string tempText = "qe_tempText";
        public static readonly string variables = "qe_variables";
        public static readonly string currentChooser = "qe_currentChooser";
        public static readonly string characterBusy = "qe_characterBusy";
        public static readonly string lastCheckpoint = "qe_lastCheckpoint";
        public static readonly string checkpoints = "qe_checkpoints";
        public static readonly string checkpointsTime = "qe_checkpointsTime";
        public static readonly string fastModeString = "qe_fastModeString";
        public static readonly string appLanguage = "qe_appLanguage";
        public static readonly string soundEnabled = "qe_soundEnabled";
        public static readonly string musicEnabled = "qe_musicEnabled";
    }

    /// <summary>
    /// Id written by the most recent successful SaveCheckpoint, or empty when none is saved.
    /// </summary>
    public static string lastCheckpoint
    {
        get { return PlayerPrefs.GetString(GetSaveString(SaveIds.lastCheckpoint), string.Empty); }
    }  
    
    /// <summary>
    /// Returns null for an unknown id rather than throwing.
    /// </summary>
    public static string GetTempText(string id)
    {
        if (tempText.ContainsKey(id))
        {
            return tempText[id];
        }
        return null;
    }

    public static void SetTempText(string id, string text)
    {
        if (tempText.ContainsKey(id))
        {
            tempText[id] = text;
        }
        else
        {
            tempText.Add(id, text);
        }

    }

    public static void AddVariable(string name)
    {
        if (GlobalStat.variables.ContainsKey(name))
            return;

        GlobalStat.variables.Add(name, 0.0f);
    }

    /// <summary>
    /// A pending value wins over the committed one; an id that is in neither dictionary makes the
    /// indexer throw KeyNotFoundException.
    /// </summary>
    public static float GetTempVar(string id)
    {
        if (tempVariables.ContainsKey(id))
        {
            return tempVariables[id].value;
        }
        return variables[id];
    }

    /// <summary>
    /// Writes only the pending layer and leaves variables untouched.
    /// </summary>
    public static void SetTempVar(string id, float value, float delay)
    {

        if (tempVariables.ContainsKey(id))
        {
            tempVariables[id].value = value;
            tempVariables[id].delay = delay;
        }
        else
        {
            tempVariables.Add(id, new TempVarDescriptor(id, value, delay));
        }

    }

    /*   ========================================= CHAT =====================================*/

    [System.Obsolete]
    public static void RegisterEvent(string message, ChatController.MessageType messageType)
    {
        // Each line is laid out as message, delimiter1, numeric message type, delimiter0, then a
        // newline.
        chatProgress.Append(message).Append(ServiceSymbols.delimiter1).Append((int)messageType).Append(ServiceSymbols.delimiter0);
        chatProgress.Append("\n");
    }

    [System.Obsolete]
    public static void RegisterEvent(string[] messages)
    {
        foreach (string message in messages)
        {
            chatProgress.Append(message).Append(ServiceSymbols.delimiter0);
        }
        chatProgress.Append("\n");
    }

    /// <summary>
    /// Reads the chat text that SaveChat stored for the given checkpoint, or empty when none was
    /// saved.
    /// </summary>
    public static string GetChatString(string checkpointId = "")
    {
        return PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.chat), string.Empty);
    }

    public static string GetChatString_OBSOLETE()
    {
        return chatProgress.ToString();
    }

    public static void SaveFastMode()
    {
        // fastModeString must already be loaded, or this throws on the null builder.
        PlayerPrefs.SetString(GetSaveString(SaveIds.fastModeString), fastModeString.ToString());
    }

    public static void LoadFastMode()
    {
        fastModeString = new StringBuilder(PlayerPrefs.GetString(GetSaveString(SaveIds.fastModeString), string.Empty));
    }

    public static void SaveSettings()
    {
        PlayerPrefs.SetInt(GetSaveString(SaveIds.soundEnabled), soundEnabled ? 1 : 0);
        PlayerPrefs.SetInt(GetSaveString(SaveIds.musicEnabled), musicEnabled ? 1 : 0);
        PlayerPrefs.SetInt(GetSaveString(SaveIds.appLanguage), (int)language);
    }

    /// <summary>
    /// Missing sound and music keys read as 1, so a fresh install starts with both on; a missing
    /// language falls back to the device language.
    /// </summary>
    public static void LoadSettings()
    {
        soundEnabled = PlayerPrefs.GetInt(GetSaveString(SaveIds.soundEnabled), 1) == 1;
        musicEnabled = PlayerPrefs.GetInt(GetSaveString(SaveIds.musicEnabled), 1) == 1;



        if (PlayerPrefs.HasKey(GetSaveString(SaveIds.appLanguage)))
        {
            language = (SystemLanguage)PlayerPrefs.GetInt(GetSaveString(SaveIds.appLanguage));
        }
        else
        {
            language = Application.systemLanguage;

        }

    }

    [System.Obsolete]
    public static void SaveCurrentChooser(List<DalvovanEventDescriptor> answers, string checkpointId = "")
    {
        StringBuilder builder = new StringBuilder();

        foreach (DalvovanEventDescriptor answer in answers)
        {
            builder.Append(answer.id).Append("\n");
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.currentChooser), builder.ToString());
    }

    [System.Obsolete]
    public static List<DalvovanEventDescriptor> LoadCurrentChooser()
    {
        List<DalvovanEventDescriptor> resultSequence = new List<DalvovanEventDescriptor>();

        string rawString = PlayerPrefs.GetString(GetSaveString(SaveIds.currentChooser), string.Empty).Trim();

        string[] loadedString = rawString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string rawEvent in loadedString)
        {
            // GetEvent's null for an unknown id is added unchecked, so the list can hold null
            // entries.
            resultSequence.Add(GameConfigManager.GetEvent(rawEvent));
        }

        return resultSequence;
    }

    [System.Obsolete]
    public static void ClearCurrentChooser()
    {
        PlayerPrefs.DeleteKey(GetSaveString(SaveIds.currentChooser));
    }

    /// <summary>
    /// Each event becomes one line of id, delimiter0 and tempTime; for example, event 0x5 with
    /// tempTime 6 is written as 0x5, then delimiter0, then 6.
    /// </summary>
    public static void SaveScheduledSequence(List<DalvovanEventDescriptor> sequence, string checkpointId = "")
    {
        StringBuilder builder = new StringBuilder();
        foreach (DalvovanEventDescriptor dalvovanEvent in sequence)
        {
            builder.Append(dalvovanEvent.id).Append(ServiceSymbols.delimiter0).Append(dalvovanEvent.tempTime).Append("\n");
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.scheduledString), builder.ToString());
    }

    /// <summary>
    /// Parses the saved lines back into descriptors, copying each saved time into startTime. Ids no
    /// longer in the event table are logged and skipped, and an empty save yields an empty list.
    /// </summary>
    public static List<DalvovanEventDescriptor> GetScheduledSequence(string checkpointId = "")
    {
        List<DalvovanEventDescriptor> resultSequence = new List<DalvovanEventDescriptor>();

        string rawString = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.scheduledString), string.Empty).Trim();

     

        string[] loadedString = rawString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string rawEvent in loadedString)
        {
            string[] fields = rawEvent.Trim().Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.RemoveEmptyEntries);

            DalvovanEventDescriptor dalvovanEvent = GameConfigManager.GetEvent(fields[0]);
            if (dalvovanEvent == null)
            {
                Debug.LogError("No such id in xml (GetScheduledSequence) " + fields[0]);
                continue;
            }

            // A line without a time field makes fields[1] throw.
            float startTime = float.Parse(fields[1]);

            dalvovanEvent.startTime = startTime;
            resultSequence.Add(dalvovanEvent);
        }

        return resultSequence;
    }

    /// <summary>
    /// Stores the current time from Utils.GetTime as text; GetSchedulingTime reads it back through
    /// Utils.StringToTime, using "0" when nothing was saved.
    /// </summary>
    public static void SaveSchedulingTime(string checkpointId = "")
    {
        string time = Utils.GetTime().ToString();
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.schedulingTime), time);
    }
    public static double GetSchedulingTime(string checkpointId = "")
    {
        return Utils.StringToTime(PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.schedulingTime), "0"));
    }
    /// <summary>
    /// Writes every pending variable as one line, so calling ApplyTempVariables beforehand would
    /// leave nothing to save.
    /// </summary>
    public static void SaveTempVariables(string checkpointId = "")
    {
        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, TempVarDescriptor> pair in tempVariables)
        {
            builder.Append(pair.Value.ToString()).Append("\n");
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.tempVars), builder.ToString());

    }

    /// <summary>
    /// Merges the saved pending values into tempVariables without clearing existing entries first.
    /// </summary>
    public static void LoadTempVariables(string checkpointId = "")
    {
        string rawString = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.tempVars), string.Empty).Trim();



        string[] loadedString = rawString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string rawVar in loadedString)
        {
            string[] fields = rawVar.Trim().Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.RemoveEmptyEntries);

            GlobalStat.SetTempVar(fields[0], float.Parse(fields[1]), float.Parse(fields[2]));
        }

    }
    /// <summary>
    /// Drops all pending values, so later GetTempVar calls see the committed variables again.
    /// </summary>
    public static void ApplyTempVariables()
    {
        tempVariables.Clear();
    }

    /// <summary>
    /// Wipes every PlayerPrefs key, settings included, and zeroes the committed variables while
    /// keeping their names. Pending variables and temp text are not cleared here.
    /// </summary>
    public static void ResetAll()
    {
        PlayerPrefs.DeleteAll();

        chatProgress = new StringBuilder();
        // Keys are copied out first, because assigning through the indexer while enumerating Keys
        // invalidates the enumerator and throws.
        string[] tempKeys = new string[GlobalStat.variables.Count];
        int i = 0;
        foreach (string key in GlobalStat.variables.Keys)
        {
            tempKeys[i++] = key;
        }
        foreach (string key in tempKeys)
        {
            variables[key] = 0;
        }

    }


    public static bool characterBusy = false;

    /// <summary>
    /// Returns false and saves nothing when the id is already recorded. Otherwise it snapshots
    /// variables, temp text and characterBusy under the id prefix and records the time. The
    /// checkpoint list itself reaches PlayerPrefs only through SaveCheckpoints, for example via
    /// SaveProgress.
    /// </summary>
    public static bool SaveCheckpoint(string id)
    {
        if (checkpoints.Contains(id))
        {
            return false;
        }

        checkpoints.Add(id);
        checkpointsTime.Add(System.DateTime.Now.ToString());

        SaveVariables(id);
        SaveTempText(id);


        PlayerPrefs.SetString(GetSaveString(SaveIds.lastCheckpoint), id);
        PlayerPrefs.SetInt(id + GetSaveString(SaveIds.characterBusy), characterBusy ? 1 : 0);


        Debug.Log("CHECKPOINT REACHED! " + checkpoints.Contains(id));
        return true;
    }

    /// <summary>
    /// Saves the unprefixed current copy of the state, together with the checkpoint list and the
    /// fast-mode record.
    /// </summary>
    public static void SaveProgress()
    {
        SaveVariables();
        SaveTempText();
        SaveCheckpoints();
        SaveFastMode();
        PlayerPrefs.SetInt(GetSaveString(SaveIds.characterBusy), characterBusy ? 1 : 0);
    }

    /// <summary>
    /// Variables, obsolete chat, temp text and characterBusy come from the copy stored under
    /// checkpointId, where an empty id means the current save. The checkpoint lists and fast mode
    /// are always read from the unprefixed keys. Variables and temp text are merged into the
    /// existing dictionaries rather than replacing them.
    /// </summary>
    public static void LoadProgress(string checkpointId)
    {
        LoadVariables(checkpointId);
        LoadChat_OBSOLETE(checkpointId);
        LoadTempText(checkpointId);
        LoadCheckpoints();
        LoadFastMode();

        characterBusy = PlayerPrefs.GetInt(checkpointId + GetSaveString(SaveIds.characterBusy), 0) == 1;
    }

    public static void SaveCheckpoints()
    {
        StringBuilder builder = new StringBuilder();
        StringBuilder builderTime = new StringBuilder();

        // Assumes checkpointsTime is at least as long as checkpoints; SaveCheckpoint appends to
        // both together.
        for (int i = 0; i < checkpoints.Count; i++)
        {
            builder.Append(checkpoints[i]).Append(ServiceSymbols.delimiter0);
            builderTime.Append(checkpointsTime[i]).Append(ServiceSymbols.delimiter0);
        }
        PlayerPrefs.SetString(GetSaveString(SaveIds.checkpoints), builder.ToString());
        PlayerPrefs.SetString(GetSaveString(SaveIds.checkpointsTime), builderTime.ToString());
    }

    /// <summary>
    /// Empty entries are dropped, so an empty save gives two empty lists rather than lists holding
    /// an empty string.
    /// </summary>
    static void LoadCheckpoints()
    {
        string result = PlayerPrefs.GetString(GetSaveString(SaveIds.checkpoints), string.Empty);
        string[] loadedResult = result.Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.RemoveEmptyEntries);

        string[] loadedResultTime = PlayerPrefs.GetString(GetSaveString(SaveIds.checkpointsTime), string.Empty).Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.RemoveEmptyEntries);
        checkpointsTime = new List<string>(loadedResultTime);
        checkpoints = new List<string>(loadedResult);
    }

    /// <summary>
    /// Removes the obsolete chat key for the same checkpoint, so only the current format remains.
    /// </summary>
    public static void SaveChat(string chatDescription, string checkpointId = "")
    {
        if (PlayerPrefs.HasKey(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE)))
        {
            PlayerPrefs.DeleteKey(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE));
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.chat), chatDescription);
    }

    private static void LoadChat_OBSOLETE(string checkpointId = "")
    {
        chatProgress = new StringBuilder(PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.chat_OBSOLETE), string.Empty));
    }


    public static void ClearTempText()
    {
        // Replaces the dictionary instead of clearing it; the old instance is simply dropped.
        tempText = new Dictionary<string, string>();
    }

    static void SaveTempText(string checkpointId = "")
    {
        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, string> pair in tempText)
        {
            builder.Append(pair.Key).Append(ServiceSymbols.delimiter0).Append(pair.Value).Append("\n");
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.tempText), builder.ToString());
    }

    static void LoadTempText(string checkpointId = "")
    {
        string rawString = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.tempText), string.Empty).Trim();

        string[] loadedString = rawString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string rawText in loadedString)
        {
            // None keeps an empty text: a line made of an id followed by delimiter0 splits into
            // the id and an empty string, and the empty value is stored.
            string[] fields = rawText.Trim().Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.None);

            tempText[fields[0]] = fields[1];
        }

  
    }

    static void SaveVariables(string checkpointId = "")
    {

        StringBuilder builder = new StringBuilder();
        foreach (KeyValuePair<string, float> pair in variables)
        {
            builder.Append(pair.Key).Append(ServiceSymbols.delimiter0).Append(pair.Value).Append("\n");
        }
        PlayerPrefs.SetString(checkpointId + GetSaveString(SaveIds.variables), builder.ToString());
    }

    static void LoadVariables(string checkpointId = "")
    {

        string rawString = PlayerPrefs.GetString(checkpointId + GetSaveString(SaveIds.variables), string.Empty).Trim();

        

        string[] loadedString = rawString.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string rawVar in loadedString)
        {
            string[] fields = rawVar.Trim().Split(new string[] { ServiceSymbols.delimiter0 }, System.StringSplitOptions.RemoveEmptyEntries);

            // Adds or overwrites each saved name; names absent from the save keep their current
            // values.
            variables[fields[0]] = float.Parse(fields[1]);
        }
    }

    public static void ClearScheduledSequence()
    {
        // Deletes only the unprefixed copy; scheduled sequences saved under a checkpoint prefix
        // stay.
        PlayerPrefs.DeleteKey(GetSaveString(SaveIds.scheduledString));
    }

    public static void AddFastModeNode(string id)
    {
        if (("@" + fastModeString).IndexOf("@" + id + "@", System.StringComparison.Ordinal) == -1)
        {
            fastModeString.Append(id).Append("@");
        }
    }

    public static bool FastModeNodeExist(string id)
    {

        // Uses the same whole-id match as AddFastModeNode.
        return ("@" + fastModeString).IndexOf("@" + id + "@", System.StringComparison.Ordinal) != -1;
    }

    //=======================       UNITY       ==================================

    public static float time
    {
        // Unity's Time.time: seconds since the game started, as of the start of the current frame.
        get { return Time.time; }
    }

    /// <summary>
    /// Game-specific key prefix; an id without a case here gets no prefix.
    /// </summary>
    static string prefix
    {
        get
        {
            switch (GameConfigManager.gameId)
            {
                case "helloStranger":
                    return "hs_";
                case "alice":
                    return "al_";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// With gameId alice and checkpoint cp1, the key qe_variables becomes cp1 followed by
    /// al_qe_variables, i.e. cp1al_qe_variables.
    /// </summary>
    static string GetSaveString(string id)
    {
        return prefix + id;
    }


    public static SystemLanguage language;

    /// <summary>
    /// Null until LoadFastMode or LoadProgress assigns it.
    /// </summary>
    static StringBuilder fastModeString;

}

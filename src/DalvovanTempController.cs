/*
 * Runs a branching chat story: events from the loaded config are presented in a chat view, and
 * each event's link ids are expanded into further events, answer choosers or variable conditions.
 * Update moves the story forward. Each frame it either presents the single scheduled event once
 * its time comes or expands pending consequences, and it does nothing while an animation holds the
 * flow flag. On pause, quit or language change, the rest of the story is projected ahead as a
 * sequence, saved and turned into local notifications. On start, InitRoutine restores the chat and
 * replays that sequence against the time that has passed. Shared state lives in GlobalStat, and
 * the scene is reloaded to restart, resume, load a checkpoint or change language.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine.SceneManagement;

public class DalvovanTempController : MonoBehaviour {

  /// <summary>
  /// Found and initialised in InitRoutine; chat-view calls in this class go through it.
  /// </summary>
  private DalvovanChatController chatController;
 private List<string> messages;
 /// <summary>
 /// True while PauseFlowRoutine waits on an animation; Update returns early so nothing is presented
 /// or expanded mid-animation.
 /// </summary>
 private bool flow;

 /// <summary>
 /// A single slot: each ScheduleEvent call overwrites whatever was pending here.
 /// </summary>
 private DalvovanEventDescriptor scheduledEvent;
  /// <summary>
  /// Link ids waiting to be expanded by MakeConsequences; Update handles them in any frame where no
  /// event is presented, even while a future event still waits in scheduledEvent.
  /// </summary>
  private List<string> scheduledConsequences;

	/// <summary>
	/// Cache behind the gameEffects property.
	/// </summary>
	private GameEffect[] _gameEffects;
  /// <summary>
  /// Clears all global stats, saves the reset settings and fast-mode state, then reloads the scene
  /// so Start and InitRoutine run again from that state.
  /// </summary>
  public static void Restart() {
    Debug.Log("RESTART");
    GlobalStat.ResetAll();
    GlobalStat.SaveSettings();
    GlobalStat.SaveFastMode();
    
    SceneManager.LoadScene(SceneManager.GetActiveScene().name); 
  }

  /// <summary>
  /// Unknown ids are logged and dropped. All Answer links are shown together in one chooser, then
  /// conditions are checked and other types scheduled; because scheduledEvent holds one event, only
  /// the last schedulable link survives. Example: links [a1, a2, m] with a1 and a2 answers and m a
  /// message give a chooser for a1 and a2, and m is scheduled.
  /// </summary>
  private void MakeConsequences(List<string> links) {
      List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
      List<DalvovanEventDescriptor> linkedEvents = new List<DalvovanEventDescriptor>();
      foreach (string l in links) {
        DalvovanEventDescriptor e = GameConfigManager.GetEvent(l);
  			if (e == null)
  			{
  				Debug.LogError("No such id in xml (makeConsequences) " + l);
  			}
  			else
  			{
  				linkedEvents.Add(e);
  			}
      }
      foreach (DalvovanEventDescriptor link in linkedEvents) {
        if (link.type == DalvovanEventDescriptor.Type.Answer) {
          answers.Add(link);
        }
      }
      if (answers.Count > 0) {
        PresentChooser(answers);
      }
      
      // Answer links reach no case here, since they were handled above.
      foreach (DalvovanEventDescriptor link in linkedEvents) {
        switch (link.type) {
          case DalvovanEventDescriptor.Type.Condition:
            CheckCondition(link);
            break;
          case DalvovanEventDescriptor.Type.Message:
          case DalvovanEventDescriptor.Type.Action:
          case DalvovanEventDescriptor.Type.Fail:
          case DalvovanEventDescriptor.Type.Succes:
            ScheduleEvent(link);
            break;
        }
      }
  }

  /// <summary>
  /// Condition text is "name##op##value" and needs at least three parts. The value is a float
  /// literal, or else the name of another variable to compare against. Example:
  /// "pulse##&amp;gt;##3" tests variables["pulse"] &gt; 3. The entity forms &amp;lt; and &amp;gt;
  /// are accepted alongside &lt; and &gt;. An unrecognised operator leaves result false, so
  /// falseLinks are taken.
  /// </summary>
  private void CheckCondition(DalvovanEventDescriptor condition) {
    string[] args = condition.text.Trim().Split(new string[1]{"##"},StringSplitOptions.RemoveEmptyEntries);
    string varName = args[0];
    string operation = args[1];
    string value = args[2];
		float varValue = 0f;
		bool varIsNumber = false;
		if (float.TryParse(value, out varValue))
		{
			varIsNumber = true;
		}
		bool result = false;
    switch (operation) {
		case "==":
			result = (GlobalStat.variables[varName] == (varIsNumber ? varValue : GlobalStat.variables[value]));
			break;
		case "<":
		case "&lt;":
			result = (GlobalStat.variables[varName] < (varIsNumber ? varValue : GlobalStat.variables[value]));
			break;
		case ">":
		case "&gt;":
			result = (GlobalStat.variables[varName] > (varIsNumber ? varValue : GlobalStat.variables[value]));
			break;
      case ">=":
			result = (GlobalStat.variables[varName] >= (varIsNumber ? varValue : GlobalStat.variables[value]));
			break;
		case "<=":
			result = (GlobalStat.variables[varName] <= (varIsNumber ? varValue : GlobalStat.variables[value]));
			break;
		}
		// The chosen links are deferred to a later Update rather than expanded here.
		ScheduleConsequences((!result) ? condition.falseLinks : condition.links);
  }

  /// <summary>
  /// Builds prefix + "0;" + ":id" per answer, e.g. for ids a1 and a2: prefix "0;:a1:a2". The 0
  /// marks an open chooser; LoadChatRoutine writes 1 for legacy choosers that were already
  /// answered.
  /// </summary>
  private void PresentChooser(List<DalvovanEventDescriptor> answers) {
		StringBuilder stringBuilder = new StringBuilder(AnswerChooser.prefix);
		stringBuilder.Append(0).Append(";");
		foreach (DalvovanEventDescriptor answer in answers) {
			stringBuilder.Append(":").Append(answer.id);
		}
    chatController.GetScrollRect().AddAnimated(stringBuilder.ToString());
  }

  private void ScheduleEvent(DalvovanEventDescriptor gameEvent) {
    // Uses the delay configured on the event.
    ScheduleEvent(gameEvent, gameEvent.delay);
  }

  /// <summary>
  /// startTime is absolute in Time.time seconds. Any positive delay also shows the busy service
  /// message.
  /// </summary>
  private void ScheduleEvent(DalvovanEventDescriptor gameEvent, float delay) {
    scheduledEvent = gameEvent;
    scheduledEvent.startTime = Time.time + delay;
    if (delay > 0) {
      AddBusyMessage();
    }
  }

  /// <summary>
  /// Replaces any list still waiting.
  /// </summary>
  private void ScheduleConsequences(List<string> consequences) {
    scheduledConsequences = consequences;
  }

	/// <summary>
	/// The order matters: a due event wins over pending consequences, and each branch returns, so
	/// at most one story step happens per frame.
	/// </summary>
	private void Update() {
    if (flow) {
			return;
		}
    // Appending ":" lets the last id in a chooser description also match the ":" + id + ":" test.
    // Before initialisation the string is empty, so nothing matches.
    string lastDescription = GlobalStat.initialized ? chatController.GetLastEventDescription() + ":" : string.Empty;
    // An answer from a notification is applied only when the open (flag 0) chooser holding that id
    // is the last chat entry and nothing is animating. It stays pending across frames until then,
    // and is cleared after sending so it fires once.
    if (GlobalStat.scheduledNotificationAnswer != string.Empty && chatController.GetScrollRect().addingElement == null && lastDescription.StartsWith(AnswerChooser.prefix + "0;") && lastDescription.Contains(":" + GlobalStat.scheduledNotificationAnswer + ":")) {
      EventManager.SendChooserEvent(GlobalStat.scheduledNotificationAnswer);
      GlobalStat.scheduledNotificationAnswer = string.Empty;
    }

    if(scheduledEvent != null) {
			// Fast mode ignores startTime and presents at once.
			if (GlobalStat.fastMode || Time.time >= scheduledEvent.startTime) {
				// The slot is emptied before presenting so the event is shown once and later
				// consequences can schedule a new one.
				DalvovanEventDescriptor localEvent = scheduledEvent;
				scheduledEvent = null;
				PresentEvent(localEvent);
				return;
			} 
    } 
    if(scheduledConsequences != null){
			List<string> localConsequences = scheduledConsequences;
      scheduledConsequences = null;
			MakeConsequences(localConsequences);
      return;
    }
	}

	/// <summary>
	/// Holds flow true until the given animation coroutine ends, pausing Update's story steps.
	/// </summary>
	private IEnumerator PauseFlowRoutine(Coroutine process) {
		flow = true;
		yield return process;
		flow = false;
	}

	/// <summary>
	/// Message and Action events queue their links; Fail and Success queue none, so the chain stops
	/// there. Delayed messages and actions are recorded through AddFastModeNode.
	/// </summary>
	private void PresentEvent(DalvovanEventDescriptor gameEvent) {
		switch (gameEvent.type) {
		case DalvovanEventDescriptor.Type.Message:
			if (gameEvent.delay > 0f) {
				GlobalStat.AddFastModeNode(gameEvent.id);
			}
			StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Default))));
			if (gameEvent.isCheckpoint) {
				SaveCheckpoint(gameEvent);
			}
			ScheduleConsequences(gameEvent.links);
			break;
		case DalvovanEventDescriptor.Type.Fail:
      StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Fail))));
			break;
		case DalvovanEventDescriptor.Type.Succes:
			StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(gameEvent.id, MessageBlock.Type.Success))));
			break;
		case DalvovanEventDescriptor.Type.Action:
			if (gameEvent.delay > 0f) {
				GlobalStat.AddFastModeNode(gameEvent.id);
			}
			VarAction(gameEvent);
			ScheduleConsequences(gameEvent.links);
			break;
		}
	}

	private void VarAction(DalvovanEventDescriptor varAction) {
		string[] args = varAction.text.Trim().Split(new string[1]
		{
			"@@"
		}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string arg in args) {
			string[] values = arg.Trim().Split(new string[1]
			{
				"##"
			}, StringSplitOptions.RemoveEmptyEntries);
			string varName = values[0];
			string operation = values[1];
			string value = values[2];
			float varValue = 0f;
			bool varIsNumber = false;
			if (float.TryParse(value, out varValue)) {
				varIsNumber = true;
			}
			switch (operation) {
			case "=":
				GlobalStat.variables[varName] = (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case "+=":
				GlobalStat.variables[varName] += (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case "-=":
				GlobalStat.variables[varName] -= (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			}
		}
		UpdateGameEffect();
	}

  /// <summary>
  /// A choice made while an element is animating is dropped, not queued. Otherwise any pending
  /// delayed event is cancelled, the chooser is closed with the chosen id, and the answer's links
  /// are queued.
  /// </summary>
  private void ChooserEventHandler(string chosenId) {
    if (chatController.GetScrollRect().addingElement != null) {
      return;
    }
    scheduledEvent = null;
    chatController.KillCurrentChooser(chosenId);
    DalvovanEventDescriptor gameEvent = GameConfigManager.GetEvent(chosenId);
    if (gameEvent == null) {
      Debug.Log("No such id in xml (but that's impossible) " + chosenId);
    } else {
      ScheduleConsequences(gameEvent.links);
    }
    
  }

  /// <summary>
  /// Config and localisation load before the UI that uses them. Progress loads before the chat is
  /// restored, and the chat is restored before ApplySchedule, which reads its last entry. The first
  /// story event is scheduled only when neither checkpoint nor legacy chat text exists. initialized
  /// is set afterwards, enabling pause handling and the notification-answer check, and
  /// checkpointToLoad is cleared once nothing else reads it.
  /// </summary>
  private IEnumerator InitRoutine() {
    GlobalStat.LoadSettings();
    UIFactory.Init();
    LocalizationManager.LoadXML();
    GameConfigManager.LoadXML();
    FindObjectOfType<LanguageListController>().InitButtons();

    chatController = FindObjectOfType<DalvovanChatController>();
    chatController.Init();

    LoadProgress();
    yield return StartCoroutine(LoadChatRoutine());
    yield return ApplySchedule();
		if (GlobalStat.GetChatString(GlobalStat.checkpointToLoad) == string.Empty && GlobalStat.GetChatString_OBSOLETE() == string.Empty) {
			ScheduleEvent(GameConfigManager.GetFirstEvent());
		}
    GlobalStat.initialized = true;
    UpdateGameEffect();
    chatController.GetScrollRect().HideMask();
    GlobalStat.checkpointToLoad = string.Empty;
  }

  /// <summary>
  /// Skips adding a service message when the last entry already is one, so repeated delays do not
  /// stack busy messages. After splitting "prefix...id;type" on ";", info[1] is the type number.
  /// </summary>
  private void AddBusyMessage() {
    string lastDescription = chatController.GetLastEventDescription();
    if (lastDescription.StartsWith(MessageBlock.prefix)) {
      string[] info = lastDescription.Split(new string[]{";"},StringSplitOptions.RemoveEmptyEntries);
      if(int.Parse(info[1])==(int)MessageBlock.Type.Service){
        return;
      }
    }
    StartCoroutine(PauseFlowRoutine(chatController.GetScrollRect().AddAnimated(DalvovanChatController.GetMessageDescription(GameConfigManager.busyMessageNodeId, MessageBlock.Type.Service))));
  }

  /// <summary>
  /// Legacy chat text is converted into current descriptions; otherwise the chat saved for
  /// checkpointToLoad is split by line. All descriptions are pooled and the screen is filled from
  /// the pool.
  /// </summary>
  private IEnumerator LoadChatRoutine() {
		string[] chatEventsDescriptions = new string[0];
    string chatString_legacy = GlobalStat.GetChatString_OBSOLETE();
		if (chatString_legacy.Length > 0)
		{
			List<string> convertedEvents = new List<string>();
			string[] chat = chatString_legacy.Trim().Split(new string[1]
			{
				"\n"
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string eventString in chat)
			{
				string[] texts = eventString.Trim().Split(new string[1]
				{
					ServiceSymbols.delimiter0
				}, StringSplitOptions.RemoveEmptyEntries);
				// More than one part means a legacy chooser that was answered: every part but the
				// last is an answer id, and the last is the chosen one. Example: parts x, y, z
				// give prefix + "1;:x:y;z".
				if (texts.Length > 1)
				{
					StringBuilder stringBuilder = new StringBuilder(AnswerChooser.prefix);
					stringBuilder.Append(1).Append(";");
					for (int i = 0; i < texts.Length - 1; i++)
					{
						stringBuilder.Append(":").Append(texts[i]);
					}
					stringBuilder.Append(";");
					stringBuilder.Append(texts[texts.Length - 1]);
					convertedEvents.Add(stringBuilder.ToString());
				}
				else
				{
					// A single part is a message, optionally carrying a numeric legacy type after
					// delimiter1; types not listed below stay Default.
					MessageBlock.Type tempMessageType = MessageBlock.Type.Default;
					string legacyText = eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty);
					if (eventString.Contains(ServiceSymbols.delimiter1))
					{
						string[] eventStringTemp = eventString.Trim().Replace(ServiceSymbols.delimiter0, string.Empty).Split(new string[1]
						{
							ServiceSymbols.delimiter1
						}, StringSplitOptions.RemoveEmptyEntries);
						switch ((ChatController.MessageType)int.Parse(eventStringTemp[1]))
						{
						case ChatController.MessageType.Fail:
							tempMessageType = MessageBlock.Type.Fail;
							break;
						case ChatController.MessageType.Service:
							tempMessageType = MessageBlock.Type.Service;
							break;
						case ChatController.MessageType.Success:
							tempMessageType = MessageBlock.Type.Success;
							break;
						}
						legacyText = eventStringTemp[0];
					}
					// The legacy message text is mapped back to its localisation id; lines with no
					// id are dropped.
					string textId = LocalizationManager.GetIdByText(legacyText);
					if (textId != null && textId != string.Empty)
					{
						convertedEvents.Add(DalvovanChatController.GetMessageDescription(textId, tempMessageType));
					}
				}
			}
			chatEventsDescriptions = convertedEvents.ToArray();
		} 
    else {
			string chatString = GlobalStat.GetChatString(GlobalStat.checkpointToLoad).Trim();
			chatEventsDescriptions = chatString.Split(new string[1]
			{
				"\n"
			}, StringSplitOptions.RemoveEmptyEntries);
		}
		foreach (string description in chatEventsDescriptions) {
			chatController.AddDescriptionToPool(description.Trim());
		}
    yield return chatController.FillScreenFromPool();
	}

	private void LoadProgress() {
		GlobalStat.LoadProgress(GlobalStat.checkpointToLoad);
		GlobalStat.LoadTempVariables(GlobalStat.checkpointToLoad);
	}
  
  /// <summary>
  /// Sets scheduled so SaveAndSchedule runs once until ApplyScheduleRoutine clears it. With no
  /// event pending, the story is rewound. If the last chat entry is a message, it is removed and
  /// its event rescheduled. If it is an answered (flag 1) chooser, the last two entries are removed
  /// and the last message's event rescheduled. An open chooser leaves nothing pending, so the saved
  /// sequence is cleared.
  /// </summary>
  private void ScheduleSequence() {
		GlobalStat.scheduled = true;
    if(scheduledEvent==null){
      string lastEventDescription = chatController.GetScrollRect().GetLastEventDescription();
      if(lastEventDescription.StartsWith(MessageBlock.prefix)){
        lastEventDescription = lastEventDescription.Substring(MessageBlock.prefix.Length);
        string[] info = lastEventDescription.Split(new string[1]{";"},StringSplitOptions.RemoveEmptyEntries);
        scheduledEvent = GameConfigManager.GetEvent(info[0]);
				if (scheduledEvent == null)
				{
					Debug.LogError("No such id in xml (but it's no likely) " + info[0]);
				}
        chatController.GetScrollRect().RemoveLastEvent();
      } else {
        if(lastEventDescription.StartsWith(AnswerChooser.prefix)){
          string[] info = lastEventDescription.Substring(AnswerChooser.prefix.Length).Split(new string[1]{";"},StringSplitOptions.RemoveEmptyEntries);
          if(int.Parse(info[0])==1){
            string lastMessageDescription = chatController.GetScrollRect().GetLastMessageDescription();
            if(lastMessageDescription!=String.Empty){
              string[] info2 = lastMessageDescription.Substring(MessageBlock.prefix.Length).Split(new string[1]{";"},StringSplitOptions.RemoveEmptyEntries);
              scheduledEvent = GameConfigManager.GetEvent(info2[0]);
              chatController.GetScrollRect().RemoveLastEvent();
              chatController.GetScrollRect().RemoveLastEvent();
            }
          }
        }
      }
    }
    if(scheduledEvent!=null){
			List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
			// The seconds left until the pending event; GetSequence projects the following events
			// from this offset.
			float timeOffset = scheduledEvent.startTime - Time.time;
			scheduledEvent.tempTime = timeOffset;
			GlobalStat.ClearTempText();
			GameConfigManager.GetSequence(scheduledEvent, ref sequence, timeOffset, scheduledEvent);
			GlobalStat.SaveScheduledSequence(sequence, string.Empty);
			GlobalStat.SaveTempVariables();
			float targetTime = 0f;
			float delta = 0f;
			List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
			List<string> texts = new List<string>();
			List<int> times = new List<int>();
			int firstIndex = 0;
			// Collects message texts and notification times. Messages sharing a tempTime get one
			// extra second each so they are not simultaneous. Example: tempTimes 10, 10, 12 give
			// times 11, 12, 13. firstIndex ends on the last message before the first answer, e.g.
			// 1 for message, message, answer, message.
			for (int i = 0; i < sequence.Count; i++) {
				DalvovanEventDescriptor gameEvent = sequence[i];
				if (gameEvent.type == DalvovanEventDescriptor.Type.Message) {
					if (targetTime == gameEvent.tempTime) {
						delta += 1f;
					} else {
						delta = 1f;
					}
					if (answers.Count == 0) {
						firstIndex = texts.Count;
					}
					texts.Add(gameEvent.tempText);
					times.Add((int)(gameEvent.tempTime + delta));
					targetTime = gameEvent.tempTime;
				} else if (gameEvent.type == DalvovanEventDescriptor.Type.Answer) {
					answers.Add(gameEvent);
				}
			}
			// On iOS the message right before the answers gets one notification carrying up to two
			// answer ids and texts; the loop below skips it to avoid a duplicate.
			if (Application.platform == RuntimePlatform.IPhonePlayer && answers.Count > 0 && texts.Count > 0) {
				string id = answers[0].id;
				string tempText = answers[0].tempText;
				string id2 = (answers.Count > 1) ? answers[1].id : string.Empty;
				string tempText2 = (answers.Count > 1) ? answers[1].tempText : string.Empty;
				IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[firstIndex], times[firstIndex], id, tempText, id2, tempText2);
			}
			for (int i = 0; i < texts.Count; i++) {
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					if (i == firstIndex && answers.Count > 0) {
						continue;
					}
					IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[i], times[i]);
				} else {
					// Other platforms get plain notifications with the configured title and no
					// answers.
					SA_Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification(GameConfigManager.notificationTitle, texts[i], times[i]);
				}
			}
			// The reference time ApplyScheduleRoutine subtracts from Utils.GetTime to find how
			// much time has passed.
			GlobalStat.SaveSchedulingTime();
    } else {
			GlobalStat.ClearScheduledSequence();
    }
    scheduledEvent = null;
  }

  /// <summary>
  /// Clears scheduled, applies the saved temporary variables and cancels pending notifications.
  /// With no saved sequence, the links of the last chat message are queued again. Otherwise every
  /// event whose startTime is at most the elapsed seconds is replayed in order. Example: startTimes
  /// 5 and 30 with 12 seconds passed replay the first and schedule the second 18 seconds ahead.
  /// </summary>
  private IEnumerator ApplyScheduleRoutine() {
		Debug.Log("APPLYING SCHEDULE" + GlobalStat.checkpointToLoad);
		GlobalStat.scheduled = false;
		GlobalStat.ApplyTempVariables();
		SA_Singleton<UM_NotificationController>.Instance.CancelAllLocalNotifications();
		List<DalvovanEventDescriptor> sequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
		if (sequence.Count == 0) {
			string lastEventDescription = chatController.GetLastEventDescription();
			if (lastEventDescription.StartsWith(MessageBlock.prefix)) {
				lastEventDescription = lastEventDescription.Substring(MessageBlock.prefix.Length);
				string[] info = lastEventDescription.Split(new string[1]
				{
					";"
				}, StringSplitOptions.RemoveEmptyEntries);
        ScheduleConsequences(GameConfigManager.GetEvent(info[0]).links);
			}
		}
		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		float passedTime = (float)(Utils.GetTime() - GlobalStat.GetSchedulingTime(GlobalStat.checkpointToLoad));
		while (sequence.Count > 0 && sequence[0].startTime <= passedTime) {
			DalvovanEventDescriptor gameEvent = sequence[0];
			sequence.RemoveAt(0);
			switch (gameEvent.type) {
			case DalvovanEventDescriptor.Type.Answer:
				answers.Add(gameEvent);
				break;
			case DalvovanEventDescriptor.Type.Message:
				if (gameEvent.delay > 0f) {
					GlobalStat.AddFastModeNode(gameEvent.id);
				}
				yield return chatController.AddChatMessage(gameEvent.id, MessageBlock.Type.Default);
				if (gameEvent.isCheckpoint) {
					SaveCheckpoint(gameEvent);
				}
				break;
			// A replayed Fail also sets the "pulse" variable, if present, to 0 before refreshing
			// effects.
			case DalvovanEventDescriptor.Type.Fail:
				yield return chatController.AddChatMessage(gameEvent.id, MessageBlock.Type.Fail);
				if (GlobalStat.variables.ContainsKey("pulse")) {
					GlobalStat.variables["pulse"] = 0f;
				}
				UpdateGameEffect();
				break;
			case DalvovanEventDescriptor.Type.Succes:
				yield return chatController.AddChatMessage(gameEvent.id, MessageBlock.Type.Success);
				break;
			case DalvovanEventDescriptor.Type.Action:
				if (gameEvent.delay > 0f) {
					GlobalStat.AddFastModeNode(gameEvent.id);
				}
				VarAction(gameEvent);
				break;
      }
		}
    yield return null;
    // Answers replayed in the loop are shown as one chooser.
    if (answers.Count > 0) {
      PresentChooser(answers);
    }

    if (sequence.Count > 0) {
      // Answers still ahead are skipped. Only the first pending non-answer event is scheduled,
      // since scheduledEvent holds one.
      foreach (DalvovanEventDescriptor waitingEvent in sequence) {
        if (waitingEvent.type == DalvovanEventDescriptor.Type.Message ||
          waitingEvent.type == DalvovanEventDescriptor.Type.Fail ||
          waitingEvent.type == DalvovanEventDescriptor.Type.Succes ||
          waitingEvent.type == DalvovanEventDescriptor.Type.Action) {
          ScheduleEvent(waitingEvent, waitingEvent.startTime - passedTime);
          break;
        }
      }
    }
	}

  private Coroutine ApplySchedule() {
    return StartCoroutine(ApplyScheduleRoutine());
  }

  /// <summary>
  /// The chat is saved under the checkpoint id only when GlobalStat.SaveCheckpoint returns true.
  /// </summary>
  private void SaveCheckpoint(DalvovanEventDescriptor checkpoint) {
		Debug.Log("DALVOVAN SAVE " + checkpoint.id);
    if (GlobalStat.SaveCheckpoint(checkpoint.id))
    {
      GlobalStat.SaveChat(chatController.GetChatDescription(), checkpoint.id);
    }
	}

  /// <summary>
  /// Saves progress, then reloads the scene. InitRoutine then loads progress and chat for
  /// checkpointId and clears it.
  /// </summary>
  private void LoadCheckpointHandler(string checkpointId) {
    GlobalStat.SaveProgress();
    GlobalStat.checkpointToLoad = checkpointId;
    Debug.Log("LOAD CHECKPOINT "+GlobalStat.checkpointToLoad);
    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
  }

  /// <summary>
  /// Choosing the current language does nothing. Scheduling and saving before the reload lets the
  /// new scene resume the story through ApplyScheduleRoutine.
  /// </summary>
  private void ChangeLanguageHandler(SystemLanguage language) {
    if (GlobalStat.language == language) {
      return;
    }
    GlobalStat.language = language;
    GlobalStat.SaveSettings();
    SaveAndSchedule();
    GlobalStat.ClearTempText();
    GlobalStat.SaveProgress();
    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
  }

  /// <summary>
  /// Subscriptions are removed again in OnDisable.
  /// </summary>
  private void OnEnable() {
    EventManager.ChooserEvent += ChooserEventHandler;
    EventManager.ChangeLanguageEvent += ChangeLanguageHandler;
    EventManager.LoadCheckpointEvent += LoadCheckpointHandler;

  }

  private void OnDisable() {
    EventManager.ChooserEvent -= ChooserEventHandler;
    EventManager.ChangeLanguageEvent -= ChangeLanguageHandler;
    EventManager.LoadCheckpointEvent -= LoadCheckpointHandler;
  }

  /// <summary>
  /// initialized stays false until InitRoutine finishes, which keeps pause handling off.
  /// </summary>
  private void Start() {
    GlobalStat.initialized = false;
    StartCoroutine(InitRoutine());
  }

  /// <summary>
  /// Pausing saves and schedules the story. Resuming reloads the scene so the saved sequence is
  /// replayed against the time that has passed.
  /// </summary>
  private void OnApplicationPause(bool pause) {
    if(!GlobalStat.initialized){
      return;
    }
    if (pause) {
      Debug.Log("SHEDULING SEQUENCE FROM PAUSE");
			SaveAndSchedule();
		} else {
      SceneManager.LoadScene(SceneManager.GetActiveScene().name); 
    }
  }
  
  private void OnApplicationQuit() {
    Debug.Log("SHEDULING SEQUENCE FROM QUIT");
    SaveAndSchedule();
  }

  /// <summary>
  /// The scheduled flag stops a pause followed by quit from scheduling twice; only
  /// ApplyScheduleRoutine clears it. ScheduleSequence runs before the chat is saved because it may
  /// remove trailing entries, which are then replayed from the sequence.
  /// </summary>
  private void SaveAndSchedule() {
    if (GlobalStat.scheduled) {
			return;
		}
		Debug.Log("SAVE AND SCHEDULE");
    ScheduleSequence();
    GlobalStat.SaveProgress();
    GlobalStat.SaveChat(chatController.GetChatDescription(), string.Empty);
    PlayerPrefs.Save();
	}

	/// <summary>
	/// Found and initialised on first access only, so effects created after that are not included.
	/// </summary>
	private GameEffect[] gameEffects {
		get {
			if (_gameEffects == null) {
				_gameEffects = FindObjectsOfType<GameEffect>();
				foreach (GameEffect gameEffect in _gameEffects) {
					gameEffect.Init();
				}
			}
			return _gameEffects;
		}
	}
	private void UpdateGameEffect() {
		if (gameEffects != null) {
			foreach (GameEffect gameEffect in gameEffects) {
				gameEffect.ApplyChanges();
			}
		}
	}

	/// <summary>
	/// Stores an answer id for Update to send once its open chooser is the last chat entry.
	/// </summary>
	public void ScheduleNotificationAnswer(string message) {
		GlobalStat.scheduledNotificationAnswer = message;
	}
}

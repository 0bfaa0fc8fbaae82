/*
 * Drives a branching chat story. Each event comes from GameConfigManager by id and is shown as a
 * chooser of answers, scheduled to appear after a delay, or run as a condition or variable action;
 * a shown event's links lead to the next ones. Chat visuals are ChatController coroutines queued
 * through AddChatRoutine so they play one at a time in order. On pause or quit the pending event
 * and what follows become local notifications and are saved through GlobalStat. On resume or the
 * next start, ApplySchedule replays what should have happened meanwhile. GlobalStat is the shared
 * store for variables, chat history, checkpoints and flags such as initialized and scheduled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;

[Obsolete]
public class GameController : MonoBehaviour {
	private ChatController chatController;
	/// <summary>
	/// True while ChatRoutine is draining the queue; AddChatRoutine checks it so only one drain
	/// coroutine runs at a time.
	/// </summary>
	private bool chatFlow = false;
	/// <summary>
	/// Pending chat coroutines, run front first. Index-aligned with eventsQueue: both are added to
	/// and removed from together.
	/// </summary>
	private List<IEnumerator> chatRoutines;	
	/// <summary>
	/// One label per queued routine: an event id, a chooser's answer ids each followed by
	/// delimiter0, or a fixed label such as "hideTypingAnimation". ScheduleCurrentRoutines and
	/// SkipRoutines only act on labels starting with "0x".
	/// </summary>
	private List<string> eventsQueue;
	/// <summary>
	/// The single pending delayed event. Each ScheduleEvent call overwrites it, and Update presents
	/// it once Time.time reaches its startTime.
	/// </summary>
	private DalvovanEventDescriptor scheduledEvent = null;
	/// <summary>
	/// Answers currently offered; null when no chooser is open, in which case ChooserEventHandler
	/// ignores picks.
	/// </summary>
	private List<DalvovanEventDescriptor> currentChooser = null;
	public HeartMonitorEffect heartMonitorEffect;



	// Use this for initialization
	void Awake() {
		// Settings load in Awake so values such as fastMode are in place before InitRoutine starts
		// from Start.
		GlobalStat.LoadSettings();
	}

	void Start () {		
		// Stays false until InitRoutine finishes; ApplyPulse, OnApplicationPause and SplashRoutine
		// all wait on it.
		GlobalStat.initialized = false;
		StartCoroutine(InitRoutine());	
	}
	
	// Update is called once per frame
	void Update () {
		if (scheduledEvent != null) {
			bool present = false;												
			// In fast mode the pending event is presented on the next frame, whatever its delay.
			if (Time.time >= scheduledEvent.startTime || GlobalStat.fastMode) {
				present = true;
			}

			if (present) {
				// The field is cleared before presenting because PresentEvent can schedule a
				// follow-up into the same field through MakeConsequences.
				DalvovanEventDescriptor tempEvent = scheduledEvent;
				scheduledEvent = null;
				PresentEvent(tempEvent);
			}
		}

		// An answer picked from a notification waits here until a chooser is open. It is then sent
		// and cleared so it fires once.
		if (GlobalStat.scheduledNotificationAnswer != string.Empty && currentChooser != null) {
			EventManager.SendChooserEvent(GlobalStat.scheduledNotificationAnswer);
			GlobalStat.scheduledNotificationAnswer = string.Empty;
		}
	}



	void OnEnable() {
		// Paired with the removals in OnDisable, so a disabled controller stops receiving chooser
		// and checkpoint events.
		EventManager.ChooserEvent += ChooserEventHandler;
		EventManager.LoadCheckpointEvent += LoadCheckpointHandler;
	}

	void OnDisable() {
		EventManager.ChooserEvent -= ChooserEventHandler;
		EventManager.LoadCheckpointEvent -= LoadCheckpointHandler;
	}

	IEnumerator InitRoutine() {		
		chatRoutines = new List<IEnumerator>();		
		eventsQueue = new List<string>();

		chatController = FindObjectOfType<ChatController>(); 

		LocalizationManager.LoadXML();		
		GameConfigManager.LoadXML();

		float startLoadingTime = Time.time;	
		yield return StartCoroutine(LoadChatRoutine());

		// Loading takes at least one second. If LoadChatRoutine took 0.3 s the wait is 0.7 s; past
		// 1 s the clamp makes it 0.
		float loadingDelta = Time.time - startLoadingTime;
		float minloadingTime = 1f;
		yield return new WaitForSeconds(Mathf.Clamp(minloadingTime - loadingDelta, 0f, minloadingTime));

		// An empty saved chat means a new game. The story starts from the first event, with pulse
		// reset to 100 when that variable exists.
		if (GlobalStat.GetChatString_OBSOLETE() == string.Empty) {
			List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
			DalvovanEventDescriptor firstEvent = GameConfigManager.GetFirstEvent();
			if (GlobalStat.variables.ContainsKey("pulse")) {
				GlobalStat.variables["pulse"] = 100f;
			}
			// The first event is routed like a consequence in MakeConsequences; an Answer opens a
			// chooser holding just that answer.
			switch (firstEvent.type) {
				case DalvovanEventDescriptor.Type.Answer:
					answers.Add(firstEvent);
					break;				

				case DalvovanEventDescriptor.Type.Message:
				case DalvovanEventDescriptor.Type.Action:
				case DalvovanEventDescriptor.Type.Fail:
				case DalvovanEventDescriptor.Type.Succes:
					ScheduleEvent(firstEvent);
					break;

				case DalvovanEventDescriptor.Type.Condition:
					CheckCondition(firstEvent);
					break;
			}

			if (answers.Count > 0) {
				PresentChooser(answers);
			}
		}

		// Re-shows a chooser saved by ScheduleSequence, if any.
		RestoreChooser();

		// Set before ApplyPulse so that call actually updates the heart monitor.
		GlobalStat.initialized = true;

		ApplyPulse();
	}

	/// <summary>
	/// Saves progress, parks the checkpoint id and clears the saved chooser, then reloads the
	/// scene. LoadChatRoutine in the new instance reads checkpointToLoad.
	/// </summary>
	private void LoadCheckpointHandler(string checkpointId) {
		GlobalStat.SaveProgress();
		GlobalStat.checkpointToLoad = checkpointId;
		GlobalStat.ClearCurrentChooser();
		Application.LoadLevel(Application.loadedLevel);
	}

	private void ChooserEventHandler(string choosenId) {
		if (currentChooser == null) {
			return;
		}

		// Dropping the pending delayed event lets the chosen answer's links alone decide what
		// comes next.
		scheduledEvent = null;

		DalvovanEventDescriptor choosenAnswer = GameConfigManager.GetEvent(choosenId);
		KillCurrentChooser(choosenId);
		MakeConsequences(choosenAnswer.links);
	}
	
	/// <summary>
	/// Resolves link ids to events and drops ids GetEvent cannot find. All Answer links are
	/// gathered into one chooser, presented before the other links run, so one step can both open a
	/// chooser and schedule a message. Since each ScheduleEvent overwrites scheduledEvent, the last
	/// timed link processed is the one left pending.
	/// </summary>
	private void MakeConsequences(List<string> links) {
		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();

		List<DalvovanEventDescriptor> consequences = new List<DalvovanEventDescriptor>();

		foreach (string consequence in links) {
			consequences.Add(GameConfigManager.GetEvent(consequence));
		}
		consequences.RemoveAll(consequence => consequence == null);

		foreach (DalvovanEventDescriptor consequence in consequences) {
			if (consequence.type == DalvovanEventDescriptor.Type.Answer) {
				answers.Add(consequence);					
			}			
		}

		if (answers.Count > 0) {
			PresentChooser(answers);		
		} 

		foreach (DalvovanEventDescriptor consequence in consequences) {
			switch (consequence.type) {
				case DalvovanEventDescriptor.Type.Message:
				case DalvovanEventDescriptor.Type.Action:
				case DalvovanEventDescriptor.Type.Fail:
				case DalvovanEventDescriptor.Type.Succes:
					ScheduleEvent(consequence);
					break;
				
				case DalvovanEventDescriptor.Type.Condition:
					CheckCondition(consequence);
					break;
			}
		}	
	}

	/// <summary>
	/// Queues a routine with its label and starts the drain coroutine only if none is running.
	/// </summary>
	private void AddChatRoutine(IEnumerator routine, string eventId) {
		chatRoutines.Add(routine);
		eventsQueue.Add(eventId);
		if (!chatFlow) {
			StartCoroutine(ChatRoutine());
		}
	}

	/// <summary>
	/// Each routine is removed from both lists before it starts. Routines queued while one plays
	/// are therefore picked up by the same loop.
	/// </summary>
	private IEnumerator ChatRoutine() {
		chatFlow = true;
		while (chatRoutines.Count > 0) {
			IEnumerator nextEvent = chatRoutines[0];
			chatRoutines.RemoveAt(0);
			eventsQueue.RemoveAt(0);
			yield return StartCoroutine(nextEvent);			
		}
		chatFlow = false;
	}

	/// <summary>
	/// Queues the chooser-removal animation, then records every offered answer id followed by the
	/// chosen id as one entry. Offering A and B and choosing B records A, B, B.
	/// </summary>
	private void KillCurrentChooser(string chosenId) {		
		AddChatRoutine(chatController.KillCurrentChooser(chosenId), "killChooser");
		
		string[] events = new string[currentChooser.Count + 1];
		for (int i = 0; i < currentChooser.Count; i++) {
			events[i] = currentChooser[i].id;
		}
		events[events.Length - 1] = chosenId;
		GlobalStat.RegisterEvent(events);
		currentChooser = null;		
	}


	/// <summary>
	/// Message and Action events with a delay are passed to GlobalStat.AddFastModeNode. Message
	/// shows text, may save a checkpoint and follows its links. Fail and Succes follow no links and
	/// queue hiding the typing animation; Fail also sets pulse to 0. Action changes variables,
	/// follows its links and refreshes the pulse. Answer and Condition types do nothing here.
	/// </summary>
	private void PresentEvent(DalvovanEventDescriptor gameEvent) {
		switch (gameEvent.type) {
			case DalvovanEventDescriptor.Type.Message:
				if (gameEvent.delay > 0f) {
					GlobalStat.AddFastModeNode(gameEvent.id);	
				}
				GlobalStat.characterBusy = false;
				AddChatRoutine(chatController.ChatMessageRoutine(gameEvent.text, ChatController.MessageType.Default), gameEvent.id);
				GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Default);
				if (gameEvent.isCheckpoint) {
					SaveCheckpoint(gameEvent);
				}				
				MakeConsequences(gameEvent.links);
				break;

			case DalvovanEventDescriptor.Type.Fail:
				GlobalStat.characterBusy = false;
				AddChatRoutine(chatController.ChatMessageRoutine(gameEvent.text, ChatController.MessageType.Fail), gameEvent.id);
				AddChatRoutine(chatController.TypingAnimationHideRoutine(), "hideTypingAnimation");
				GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Fail);
				if (GlobalStat.variables.ContainsKey("pulse")) {
					GlobalStat.variables["pulse"] = 0f;
				}
				ApplyPulse();
				break;

			case DalvovanEventDescriptor.Type.Succes:
				GlobalStat.characterBusy = false;
				AddChatRoutine(chatController.ChatMessageRoutine(gameEvent.text, ChatController.MessageType.Success), gameEvent.id);
				AddChatRoutine(chatController.TypingAnimationHideRoutine(), "hideTypingAnimation");
				GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Success);
				break;

			case DalvovanEventDescriptor.Type.Action:				
				if (gameEvent.delay > 0f) {
					GlobalStat.AddFastModeNode(gameEvent.id);	
				}				
				VarAction(gameEvent);
				MakeConsequences(gameEvent.links);
				ApplyPulse();
				break;
		}		
	}

	/// <summary>
	/// The label is each answer id followed by delimiter0, e.g. ids a and b give
	/// "a&amp;&amp;&amp;b&amp;&amp;&amp;". The trailing delimiter lets ScheduleCurrentRoutines spot
	/// a chooser even with one answer.
	/// </summary>
	private void PresentChooser(List<DalvovanEventDescriptor> answers) {		
		StringBuilder sb = new StringBuilder();
		foreach (DalvovanEventDescriptor sed in answers) {
			sb.Append(sed.id).Append(ServiceSymbols.delimiter0);
		}

		AddChatRoutine(chatController.MakeChooserRoutine(answers), sb.ToString());
		currentChooser = answers;
	}

	/// <summary>
	/// Used when restoring a saved sequence. startTime is set on the descriptor itself in Time.time
	/// seconds. freshSchedule adds the busy message only for a positive delay.
	/// </summary>
	private void ScheduleEvent(DalvovanEventDescriptor gameEvent, float delay, bool freshSchedule = false) {		
		scheduledEvent = gameEvent;
		scheduledEvent.startTime = Time.time + delay;
		if (freshSchedule && delay > 0f) {
			AddBusyMessage();
		}
	}
	
	/// <summary>
	/// Shown once per wait: characterBusy stays true until a Message, Fail, Succes or replayed
	/// Answer clears it. Never shown while a chooser is open.
	/// </summary>
	private void AddBusyMessage() {
		if (!GlobalStat.characterBusy && currentChooser == null) {
			AddChatRoutine(chatController.ChatMessageRoutine(LocalizationManager.GetString(GameConfigManager.busyMessageNodeId), ChatController.MessageType.Service), GameConfigManager.busyMessageNodeId);
			AddChatRoutine(chatController.TypingAnimationHideRoutine(), "hideTypingAnimation");			
			GlobalStat.RegisterEvent(LocalizationManager.GetString(GameConfigManager.busyMessageNodeId), ChatController.MessageType.Service);
			GlobalStat.characterBusy = true;
		}
	}

	/// <summary>
	/// Saves the checkpoint event as a one-item sequence under its own id with tempTime 0.
	/// LoadChatRoutine later follows that first event's links.
	/// </summary>
	private void SaveCheckpoint(DalvovanEventDescriptor checkpoint) {
		GlobalStat.SaveCheckpoint(checkpoint.id);		
		List<DalvovanEventDescriptor> checkpointSequence = new List<DalvovanEventDescriptor>();
		checkpoint.tempTime = 0;
		checkpointSequence.Add(checkpoint);		
		GlobalStat.SaveScheduledSequence(checkpointSequence, checkpoint.id);
	}

	/// <summary>
	/// A delayed event shows the busy message first, then becomes pending with startTime = now +
	/// delay.
	/// </summary>
	private void ScheduleEvent(DalvovanEventDescriptor gameEvent) {
		if (gameEvent.delay > 0f) {
			AddBusyMessage();
		}
		ScheduleEvent(gameEvent, gameEvent.delay);
	}

	/// <summary>
	/// Runs on pause or quit. With a pending event, GameConfigManager.GetSequence fills the list
	/// starting from it, the list is saved, and each Message becomes a local notification. Queued
	/// but unplayed chat routines also become notifications, and the open chooser is saved or
	/// cleared. scheduledEvent is cleared at the end so Update will not present it again after
	/// resume; ApplySchedule restores it from the save.
	/// </summary>
	private void ScheduleSequence() {
		GlobalStat.scheduled = true;
		if (scheduledEvent != null) {
			List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
			// Seconds left before the pending event would fire, e.g. startTime 42.5 at Time.time
			// 40 gives 2.5.
			float timeOffset = scheduledEvent.startTime - Time.time;
			scheduledEvent.tempTime = timeOffset;
			GlobalStat.ClearTempText();
			GameConfigManager.GetSequence(scheduledEvent, ref sequence, timeOffset, scheduledEvent);
			GlobalStat.SaveScheduledSequence(sequence, string.Empty);
			GlobalStat.SaveTempVariables(string.Empty);
			
			float targetTime = 0;
			float delta = 0;

			List<DalvovanEventDescriptor> iosAnswers = new List<DalvovanEventDescriptor>();
			List<string> texts = new List<string>();
			List<int> times = new List<int>();

			int firstIndex = 0;

			for (int i = 0; i < sequence.Count; i++)
			{
				DalvovanEventDescriptor gameEvent = sequence[i];
				if (gameEvent.type == DalvovanEventDescriptor.Type.Answer) {			
					iosAnswers.Add(gameEvent);
				} else if (gameEvent.type == DalvovanEventDescriptor.Type.Message) {
					// Notification times are whole seconds: tempTime plus delta, truncated, so
					// tempTime 5.7 with delta 1 fires at 6. Delta grows by one while a message's
					// tempTime equals the previous message's tempTime, and otherwise resets to 1.
					if (targetTime == gameEvent.tempTime) {
						delta += 1;						
					} else {
						delta = 1;
					}

					// firstIndex ends on the last message before the first answer. On iPhone, with
					// answers, that notification carries up to two answer buttons, so the loop
					// below skips it.
					if (iosAnswers.Count == 0) {
						firstIndex = texts.Count;
					}

					texts.Add(gameEvent.tempText);
					times.Add((int)(gameEvent.tempTime + delta));					
					targetTime = gameEvent.tempTime;
				}
			}
			
			// Only the first two answers fit on the notification; any further answers are left off
			// it.
			if (Application.platform == RuntimePlatform.IPhonePlayer && iosAnswers.Count > 0 && texts.Count > 0) {
				string iosAnsw0Id = iosAnswers[0].id;
				string iosAnsw0Text = iosAnswers[0].tempText;
				string iosAnsw1Id = iosAnswers.Count > 1 ? iosAnswers[1].id : string.Empty;
				string iosAnsw1Text = iosAnswers.Count > 1 ? iosAnswers[1].tempText : string.Empty;
				IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[firstIndex], times[firstIndex], iosAnsw0Id, iosAnsw0Text, iosAnsw1Id, iosAnsw1Text);
			}

			// On other platforms every message goes through UM_NotificationController with the
			// same title.
			for (int i = 0; i < texts.Count; i++) {
				if (Application.platform == RuntimePlatform.IPhonePlayer) {					
					if (i == firstIndex && iosAnswers.Count > 0) {
						continue;
					}					
					IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(texts[i], times[i]);
				} else {
					UM_NotificationController.Instance.ScheduleLocalNotification("Maks", texts[i], times[i]);
				}
			}			

			// Saves the current time so ApplySchedule can subtract it from Utils.GetTime to get
			// the time spent away.
			GlobalStat.SaveSchedulingTime(string.Empty);
		} else {
			GlobalStat.ClearScheduledSequence();
		}

		ScheduleCurrentRoutines();

		if (currentChooser != null) {
			GlobalStat.SaveCurrentChooser(currentChooser, string.Empty);
		} else {
			GlobalStat.ClearCurrentChooser();
		}
		scheduledEvent = null;
	}

	/// <summary>
	/// Runs on resume and at start. Replays, in list order, each saved event whose startTime is
	/// within the time away, stopping at the first one still in the future, so the saved list must
	/// be ordered by startTime. Away 30 s with events at 5, 20 and 45 s: the first two are replayed
	/// and the third becomes pending with 15 s left.
	/// </summary>
	private void ApplySchedule() {		
		GlobalStat.scheduled = false;
		GlobalStat.ApplyTempVariables();
		UM_NotificationController.Instance.CancelAllLocalNotifications();		

		List<DalvovanEventDescriptor> scheduledSequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
		List<DalvovanEventDescriptor> chooserToApply = new List<DalvovanEventDescriptor>();

		float timeSinceStart = (float)(Utils.GetTime() - GlobalStat.GetSchedulingTime(GlobalStat.checkpointToLoad));
		while (scheduledSequence.Count > 0 && scheduledSequence[0].startTime <= timeSinceStart) {
			DalvovanEventDescriptor gameEvent = scheduledSequence[0];
			scheduledSequence.RemoveAt(0);			
			switch (gameEvent.type) {
				case DalvovanEventDescriptor.Type.Answer:
					GlobalStat.characterBusy = false;
					chooserToApply.Add(gameEvent);
					break;

				case DalvovanEventDescriptor.Type.Message:
					if (gameEvent.delay > 0f) {
						GlobalStat.AddFastModeNode(gameEvent.id);													
					}
					GlobalStat.characterBusy = false;					
					// The bubble shows tempText while the history records text.
					chatController.AddChatMessage(gameEvent.tempText, ChatController.MessageType.Default);
					GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Default);
					if (gameEvent.isCheckpoint) {
						SaveCheckpoint(gameEvent);
					}					
					break;

				case DalvovanEventDescriptor.Type.Fail:
					GlobalStat.characterBusy = false;
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Fail);
					GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Fail);
					GlobalStat.variables["pulse"] = 0f;
					break;

				case DalvovanEventDescriptor.Type.Succes:
					GlobalStat.characterBusy = false;
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Success);
					GlobalStat.RegisterEvent(gameEvent.text, ChatController.MessageType.Success);
					break;

				case DalvovanEventDescriptor.Type.Action:
					if (gameEvent.delay > 0f) {
						GlobalStat.AddFastModeNode(gameEvent.id);								
					}
					VarAction(gameEvent);

					break;
			}
		}

		// Answers reached during the replay are offered together as one chooser.
		if (chooserToApply.Count > 0) {
			PresentChooser(chooserToApply);	
		}

		// Only the first remaining Message, Fail, Succes or Action becomes pending, because the
		// loop breaks after it. Events after it are reached again through links when it is
		// presented.
		if (scheduledSequence.Count > 0) {
			foreach (DalvovanEventDescriptor gameEvent in scheduledSequence) {
				if (gameEvent.type == DalvovanEventDescriptor.Type.Message || 
					gameEvent.type == DalvovanEventDescriptor.Type.Fail || 
					gameEvent.type == DalvovanEventDescriptor.Type.Succes || 
					gameEvent.type == DalvovanEventDescriptor.Type.Action) {					
					// freshSchedule is true here, so a positive remaining delay shows the busy
					// message again.
					ScheduleEvent(gameEvent, gameEvent.startTime - timeSinceStart, scheduledSequence.Count > 0);
					AddChatRoutine(chatController.UpdateChatFlowRoutine(), "updateChatFlow");
					break;
				}
			}
		}

		ApplyPulse();	
	}

	private void RestoreChooser() {
		List<DalvovanEventDescriptor> chooser = GlobalStat.LoadCurrentChooser();
		if (chooser.Count > 0) {
			PresentChooser(chooser);
		}
	}
	
	/// <summary>
	/// Same work as LoadChatRoutine, done in a single frame.
	/// </summary>
	private void LoadChat() {
		GlobalStat.LoadProgress(GlobalStat.checkpointToLoad);
		GlobalStat.LoadTempVariables(GlobalStat.checkpointToLoad);
		string chatString = GlobalStat.GetChatString_OBSOLETE().Trim();
		string[] chatEvents = chatString.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
		 foreach (string chatEvent in chatEvents) {
		 	chatController.AddDeadChatEvent(chatEvent);
		 }

		if (GlobalStat.checkpointToLoad != string.Empty) {
			List<DalvovanEventDescriptor> scheduledSequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
			MakeConsequences(scheduledSequence[0].links);
		} else {
			ApplySchedule();
		}		

		GlobalStat.checkpointToLoad = string.Empty;
	}

	/// <summary>
	/// Loads progress and temporary variables for checkpointToLoad, or the normal save when it is
	/// empty, then rebuilds the chat history from newline-separated lines.
	/// </summary>
	private IEnumerator LoadChatRoutine() {
		GlobalStat.LoadProgress(GlobalStat.checkpointToLoad);
		GlobalStat.LoadTempVariables(GlobalStat.checkpointToLoad);
		string chatString = GlobalStat.GetChatString_OBSOLETE().Trim();
		string[] chatEvents = chatString.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);		

		int i = 0;

		foreach (string chatEvent in chatEvents) {
			chatController.AddDeadChatEvent(chatEvent);
			// Yields a frame after every 12 lines and refreshes the chat, so a long history
			// doesn't stall one frame.
			if (i > 10) {
				yield return null;
				chatController.UpdateChatFlow();
				i = 0;
			} else {
				i++;
			}
		}

		// Loading a checkpoint follows the saved checkpoint event's links directly instead of
		// replaying a schedule.
		if (GlobalStat.checkpointToLoad != string.Empty) {
			List<DalvovanEventDescriptor> scheduledSequence = GlobalStat.GetScheduledSequence(GlobalStat.checkpointToLoad);
			MakeConsequences(scheduledSequence[0].links);
		} else {
			UnityEngine.Debug.Log("APPLYING SCHEDULE ON START");
			ApplySchedule();
		}

		// Cleared so the next start loads the normal save.
		GlobalStat.checkpointToLoad = string.Empty;
	}

	/// <summary>
	/// Orders events by tempTime ascending; equal times compare as 0.
	/// </summary>
	private class EventTempTimeComparer : IComparer<DalvovanEventDescriptor> {			
		public int Compare(DalvovanEventDescriptor first, DalvovanEventDescriptor second) {
			if (first.tempTime < second.tempTime) {
				return -1;
			} else if (first.tempTime > second.tempTime) {
				return 1;
			} else {
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Orders events by startTime ascending; equal times compare as 0.
	/// </summary>
	private class EventStartTimeComparer : IComparer<DalvovanEventDescriptor> {		
		public int Compare(DalvovanEventDescriptor first, DalvovanEventDescriptor second) {
			if (first.startTime < second.startTime) {
				return -1;
			} else if (first.startTime > second.startTime) {
				return 1;
			} else {
				return 0;
			}
		}
	}

	private void CheckCondition(DalvovanEventDescriptor condition) {				
		// Text has the form "var##op##value", e.g. "pulse##>##80". A value that does not parse as
		// a number is read as another variable's name. The &lt; and &gt; forms are accepted as
		// escaped XML. An unknown operator leaves the result false and follows falseLinks.
		string[] args = condition.text.Trim().Split(new string[]{"##"}, StringSplitOptions.RemoveEmptyEntries);
		string varName = args[0];
		string operation = args[1];
		string value = args[2];
		float varValue = 0f;
		bool varIsNumber = false;
		if (float.TryParse(value, out varValue)) {
			varIsNumber = true;
		}
		bool true_false = false;
		switch (operation) {
			case "==":
				// Exact float equality: 80 and 80.0001 are different.
				true_false = GlobalStat.variables[varName] == (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case "&lt;":
			case "<":
				true_false = GlobalStat.variables[varName] < (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case "&gt;":
			case ">":
				true_false = GlobalStat.variables[varName] > (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case ">=":
				true_false = GlobalStat.variables[varName] >= (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
			case "<=":
				true_false = GlobalStat.variables[varName] <= (varIsNumber ? varValue : GlobalStat.variables[value]);
				break;
		}
		MakeConsequences(true_false ? condition.links : condition.falseLinks);
	}

	private void VarAction(DalvovanEventDescriptor varAction) {
		string[] args = varAction.text.Trim().Split(new string[]{"@@"}, StringSplitOptions.RemoveEmptyEntries);	
		foreach (string arg in args) {
			string[] values = arg.Trim().Split(new string[]{"##"}, StringSplitOptions.RemoveEmptyEntries);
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
					GlobalStat.variables[varName] = varIsNumber ? varValue : GlobalStat.variables[value];
					break;
				case "+=":
					GlobalStat.variables[varName] += varIsNumber ? varValue : GlobalStat.variables[value];
					break;
				case "-=":
					GlobalStat.variables[varName] -= varIsNumber ? varValue : GlobalStat.variables[value];
					break;
			}
		}
	}

	/// <summary>
	/// Turns queued but unplayed routines into notifications on pause. Only labels starting with
	/// "0x" are read. Labels containing delimiter0 are choosers whose ids go to iosAnswers, while
	/// the list named answers collects single events.
	/// </summary>
	private void ScheduleCurrentRoutines() {
		if (eventsQueue.Count == 0) {
			return;
		}

		List<DalvovanEventDescriptor> iosAnswers = new List<DalvovanEventDescriptor>();
		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		int delta = 1;
		foreach (string eventId in eventsQueue) {
			if (!eventId.StartsWith("0x")) {
				continue;
			}
			string[] ids = eventId.Split(new string[]{ServiceSymbols.delimiter0}, StringSplitOptions.RemoveEmptyEntries);
			if (eventId.Contains(ServiceSymbols.delimiter0)) {
				foreach (string id in ids) {
					iosAnswers.Add(GameConfigManager.GetEvent(id));
				}
			} else {
				answers.Add(GameConfigManager.GetEvent(ids[0]));
			}
		}

		bool isIphone = Application.platform == RuntimePlatform.IPhonePlayer;
		// Needs both a queued chooser and at least one single event to carry its buttons.
		bool withAnswers = isIphone && iosAnswers.Count > 0 && answers.Count > 0;
		// Notifications fire 1, 2, 3... s apart. On iPhone, with a chooser queued, the last single
		// event is held back to carry the answer buttons.
		for (int i = withAnswers ? answers.Count - 1 : answers.Count, j = 0; j < i; j++) {
			string textAnsw = answers[j].text;
			switch (answers[j].type) {
				case DalvovanEventDescriptor.Type.Fail:
				case DalvovanEventDescriptor.Type.Succes:
				case DalvovanEventDescriptor.Type.BusyMessage:
					// Fail, Succes and BusyMessage texts are bracketed, e.g. "Lost" becomes
					// "[Lost]".
					textAnsw = "[" + textAnsw + "]";
					break;
			}

			UnityEngine.Debug.Log("SHEDULING ROUTINE " + textAnsw + " " + delta);

			if (isIphone) {				
				IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(textAnsw, delta);
			} else {
				UM_NotificationController.Instance.ScheduleLocalNotification("Maks", textAnsw, delta);
			}

			delta++;
		}

		// Three single events plus a chooser send two plain notifications at 1 and 2 s. The third
		// goes at 3 s with up to two answer buttons.
		if (withAnswers) {

			string iosAnsw0Id = iosAnswers[0].id;
			string iosAnsw0Text = iosAnswers[0].tempText;
			string iosAnsw1Id = iosAnswers.Count > 1 ? iosAnswers[1].id : string.Empty;
			string iosAnsw1Text = iosAnswers.Count > 1 ? iosAnswers[1].tempText : string.Empty;
			UnityEngine.Debug.Log("SCHEDULING ROUTINE " + answers[answers.Count - 1].text + " " + delta + " " + iosAnswers[0].text + " " + (iosAnswers.Count > 1 ? iosAnswers[1].text : string.Empty));
			IOSDalvovanNotificationSender.instance.ScheduleLocalNotification(answers[answers.Count - 1].tempText, delta, iosAnsw0Id, iosAnsw0Text, iosAnsw1Id, iosAnsw1Text);
		}
	}

	/// <summary>
	/// Joins each node's id attribute with underscores, e.g. a and b give "a_b".
	/// </summary>
	private string SequenceToString(List<XmlNode> sequence) {		
		StringBuilder sb = new StringBuilder();
		foreach (XmlNode node in sequence) {
			if (sb.Length > 0) {
				sb.Append("_");
			}
			sb.Append(node.Attributes.GetNamedItem("id").Value);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Update sends the stored answer once a chooser is open.
	/// </summary>
	public void ScheduleNotificationAnswer(string message) {
		GlobalStat.scheduledNotificationAnswer = message;
	}

	/// <summary>
	/// On resume, shows every queued single event instantly instead of animating it. Ids that are
	/// not found are skipped. Both queues are then emptied, and a queued chooser is re-queued so it
	/// still appears.
	/// </summary>
	private void SkipRoutines() {
		if (eventsQueue.Count == 0) {
			return;
		}

		List<DalvovanEventDescriptor> answers = new List<DalvovanEventDescriptor>();
		List<DalvovanEventDescriptor> events = new List<DalvovanEventDescriptor>();
		foreach (string eventId in eventsQueue) {
			if (!eventId.StartsWith("0x")) {
				continue;
			}
			string[] ids = eventId.Split(new string[]{ServiceSymbols.delimiter0}, StringSplitOptions.RemoveEmptyEntries);
			if (eventId.Contains(ServiceSymbols.delimiter0)) {
				foreach (string id in ids) {
					answers.Add(GameConfigManager.GetEvent(id));
				}
			} else {
				events.Add(GameConfigManager.GetEvent(ids[0]));
			}
		}

		foreach (DalvovanEventDescriptor gameEvent in events) {
			if (gameEvent == null) {
				continue;
			}
			switch (gameEvent.type) {
				case DalvovanEventDescriptor.Type.Message:
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Default);
					break;

				case DalvovanEventDescriptor.Type.Fail:			
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Fail);					
					break;

				case DalvovanEventDescriptor.Type.Succes:					
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Success);					
					break;					
				
				case DalvovanEventDescriptor.Type.BusyMessage:					
					chatController.AddChatMessage(gameEvent.text, ChatController.MessageType.Service);					
					break;
			}
		}

		chatController.HideTypingAnimationInstantly();
		eventsQueue.Clear();
		chatRoutines.Clear();

		if (answers.Count > 0) {	
			StringBuilder sb = new StringBuilder();
			foreach (DalvovanEventDescriptor sed in answers) {
				sb.Append(sed.id).Append(ServiceSymbols.delimiter0);
			}
			AddChatRoutine(chatController.MakeChooserRoutine(answers), sb.ToString());
		}
	}

	private void OnApplicationPause(bool pause) {
		// Ignored until InitRoutine has finished.
		if (!GlobalStat.initialized) {
			return;
		}

		if (pause) {
			UnityEngine.Debug.Log("SHEDULING SEQUENCE FROM PAUSE");
			ScheduleSequence();	
			GlobalStat.SaveProgress();
			// Written to disk right away, since a paused app may be killed without returning.
			PlayerPrefs.Save();
		} else {
			UnityEngine.Debug.Log("APPLYING SCHEDULE FROM PAUSE");
			// ApplySchedule replays what happened while away; SkipRoutines then flushes chat
			// animations left in the queue.
			ApplySchedule();
			SkipRoutines();
		}
	}

	private void OnApplicationQuit() {		
		// scheduled is set by a pause that already saved the schedule and cleared by
		// ApplySchedule, so quitting does not schedule twice.
		if (GlobalStat.scheduled) {
			return;
		}
		UnityEngine.Debug.Log("SHEDULING SEQUENCE FROM QUIT");
		ScheduleSequence();	
		GlobalStat.SaveProgress();

	}

	/// <summary>
	/// Resets all game state, keeps settings and fast mode saved, then reloads the scene.
	/// </summary>
	public static void Restart() {
		GlobalStat.ResetAll();
		GlobalStat.SaveSettings();
		GlobalStat.SaveFastMode();
		Application.LoadLevel(Application.loadedLevel);
	}

	public void LastCheckpoint() {
		// With no checkpoint saved, a full restart is done instead.
		if (GlobalStat.lastCheckpoint == string.Empty) {
			Restart();
			return;
		}
		GlobalStat.checkpointToLoad = GlobalStat.lastCheckpoint;		
		GlobalStat.ClearCurrentChooser();
		Application.LoadLevel(Application.loadedLevel);		
	}

	/// <summary>
	/// Does nothing before initialization or without a heart monitor; otherwise the pulse variable
	/// sets its frequency.
	/// </summary>
	private void ApplyPulse() {
		if (heartMonitorEffect == null || !GlobalStat.initialized) {
			return;
		}
		if (GlobalStat.variables.ContainsKey("pulse")) {
			heartMonitorEffect.SetFrequency(GlobalStat.variables["pulse"]);
		}
	}
}

/*
 * Gives callers one entry point to the scene's CustomScrollRect, adding message blocks and answer
 * choosers to the bottom of its list and passing other chat queries through to it. Init must run
 * before any other instance method, because each one uses the scroll rect that Init finds. The Add
 * methods return the started coroutine, so a caller can yield on it until the new item's visuals
 * have updated.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;


public class DalvovanChatController : MonoBehaviour {

	private CustomScrollRect scrollRect;

	public void Init() {
		scrollRect = FindObjectOfType<CustomScrollRect>();
		scrollRect.Init();
	}

	public Coroutine AddChatMessage(string id, MessageBlock.Type type) {
		return StartCoroutine(AddChatMessageRoutine(id, type));
	}
	
	public Coroutine AddChooser(string description) {
		return StartCoroutine(AddChooserRoutine(description));
	}

	public void AddDescriptionToPool(string description) {
		scrollRect.AddToPool(description);
	}

	public Coroutine FillScreenFromPool() {
		return scrollRect.FillScreenFromPool();
	}

	public void KillCurrentChooser(string chosenId) {
		scrollRect.KillCurrentChooser(chosenId);
	}

	public bool BusyMessageAtTheEnd() {
		return scrollRect.BusyMessageAtTheEnd();
	}

	public string GetLastEventDescription() {
		return scrollRect.GetLastEventDescription();
	}

	public CustomScrollRect GetScrollRect() {
		return scrollRect;
	}

	public string GetChatDescription() {
		return scrollRect.GetChatDescription();
	}

	/// <summary>
	/// Builds the string a message block is initialised from: the prefix, then the id, a semicolon
	/// and the type's integer value. For id "intro" and a type whose value is 2, this gives the
	/// prefix followed by "intro;2".
	/// </summary>
	public static string GetMessageDescription(string id, MessageBlock.Type type) {
		StringBuilder builder = new StringBuilder(MessageBlock.prefix);
		builder.Append(id).Append(";").Append((int)type);
		return builder.ToString();
	}
	
	/// <summary>
	/// The block is attached at the bottom before its visuals update, so the update runs with the
	/// block already in the list.
	/// </summary>
	private IEnumerator AddChatMessageRoutine(string id, MessageBlock.Type type) {
		MessageBlock message = UIFactory.GetMessageBlock();
		string messageString = GetMessageDescription(id, type);
		message.InitWithString(messageString);
		scrollRect.AddChildBottom(message.GetTransform());
		yield return message.UpdateVisuals();
	}

	private IEnumerator AddChooserRoutine(string description) {
		AnswerChooser chooser = UIFactory.GetAnswerChooser();
		chooser.InitWithString(description);
		scrollRect.AddChildBottom(chooser.GetComponent<RectTransform>());
		yield return chooser.UpdateVisuals();
	}


}

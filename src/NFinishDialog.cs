/*
 * Toggles its object and turns each choice into a FinishMessage for StoryHandler, hiding itself
 * afterwards; cancelling only hides. IsShown reads the object's active state directly, so it
 * follows Show and Hide with no separate flag.
 */
using UnityEngine;

class NFinishDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NFinishDialog _Instance;

	public GameObject NguiObject;

	public static NFinishDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NFinishDialog)) as NFinishDialog;
		}

		return _Instance;
	}

	/**
	 * 現在表示中かを返す.
	 */
	public bool IsShown()
	{
		return this.NguiObject.activeSelf;
	}

	public void Start()
	{
		NFinishDialog.Singleton ();

		this.Hide ();
	}

	public void Show()
	{
		this.NguiObject.SetActive (true);
	}

	public void Hide()
	{
		this.NguiObject.SetActive (false);
	}

	public void OnStory()
	{
		var message = new GuiCommunicator.FinishMessage ();
		message.Destination = GuiCommunicator.FinishDestination.SELECT;

		// Both choices send their message before Hide, so IsShown is still true while StoryHandler
		// handles it.
		StoryHandler.Singleton ().OnReceiveMessage (this, message);

		this.Hide ();
	}

	public void OnHome()
	{
		var message = new GuiCommunicator.FinishMessage ();
		message.Destination = GuiCommunicator.FinishDestination.HOME;

		StoryHandler.Singleton ().OnReceiveMessage (this, message);

		this.Hide ();
	}

	public void OnCancel()
	{
		this.Hide ();
	}
}

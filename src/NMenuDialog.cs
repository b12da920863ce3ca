/*
 * OnHistory, OnOption, OnFinish and OnClose each hide the menu first and then open the matching
 * dialog, if there is one. Only Show notifies StoryHandler, with a MenuMessage whose IsShown is
 * true; hiding sends no message.
 */
using UnityEngine;

/// <summary>
/// 履歴，オプション，終了を開くメニュー.
/// </summary>
class NMenuDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NMenuDialog _Instance;

	public GameObject NguiObject;

	public static NMenuDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NMenuDialog)) as NMenuDialog;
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
		this.Hide ();
	}

	/**
	 * メニューボタン. 開いたことをメッセージで知らせる.
	 */
	public void Show()
	{
		this.NguiObject.SetActive (true);

		var message = new GuiCommunicator.MenuMessage ();
		message.IsShown = true;

		StoryHandler.Singleton ().OnReceiveMessage (this, message);
	}

	public void Hide()
	{
		this.NguiObject.SetActive (false);
	}

	public void OnHistory()
	{
		this.Hide ();

		// The history dialog gets the handler's PlayerHistory as it is at the moment the dialog
		// opens.
		NHistoryDialog.Singleton ().Show (StoryHandler.Singleton ().PlayerHistory);
	}

	public void OnOption()
	{
		this.Hide ();

		NOptionDialog.Singleton ().Show ();
	}

	public void OnFinish()
	{
		this.Hide ();

		NFinishDialog.Singleton ().Show ();
	}

	public void OnClose()
	{
		this.Hide ();
	}
}

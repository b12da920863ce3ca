/*
 * Show stores the choice texts and activates the dialog. While it is active, OnGUI draws one
 * button per choice; on a press it hides the dialog and sends the chosen index in a SelectMessage.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 選択肢をボタンで表示するGUI.
/// </summary>
class NSelectorDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NSelectorDialog _Instance;

	private List<string> _Choices = new List<string>();

	public GameObject NguiObject;

	public static NSelectorDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NSelectorDialog)) as NSelectorDialog;
		}

		return _Instance;
	}

	void Start()
	{
		this.HideSoon ();
	}

	public void Show(List<string> choices)
	{
		this._Choices = choices;

		this.NguiObject.SetActive (true);
	}

	public void HideSoon()
	{
		this.NguiObject.SetActive (false);
	}

	/**
	 * 選択肢ごとのボタンを画面中央に縦に並べる. 押されたらダイアログを閉じて選択肢メッセージを送る.
	 */
	void OnGUI()
	{
		if (!this.NguiObject.activeSelf) {
			return;
		}

		GuiConfig config = GuiConfig.Singleton ();

		int width = config.ButtonWidth * 4;
		int height = config.ButtonHeight + config.Space;
		// Each row takes ButtonHeight + Space and the stack is centred: with 3 choices, a row
		// height of 50 and a screen height of 640, top is (640 - 150) / 2 = 245.
		int top = (Screen.height - this._Choices.Count * height) / 2;

		for (int i = 0; i < this._Choices.Count; i++) {
			if (GUI.Button (new Rect ((Screen.width - width) / 2, top + i * height, width, config.ButtonHeight), this._Choices [i])) {
				this.HideSoon ();

				var message = new GuiCommunicator.SelectMessage ();
				message.SelectedIndex = i;

				StoryHandler.Singleton ().OnReceiveMessage (this, message);
				// Returns after the first press, so no further buttons are drawn in this pass.
				return;
			}
		}
	}
}

/*
 * Relays a touch on the game screen to whatever is subscribed to OnPressDialog, reached through a
 * cached singleton.
 */
using UnityEngine;

/// <summary>
/// ゲーム画面へのタッチを受け取るGUI.
/// </summary>
class NGameDialog : MonoBehaviour
{
	/**
	 * ダイアログが押されたときに呼ばれるハンドラ.
	 */
	public delegate void PressHandler();
	public event PressHandler OnPressDialog;

	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NGameDialog _Instance;

	public static NGameDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NGameDialog)) as NGameDialog;
		}

		return _Instance;
	}

	void Start()
	{
	}

	/**
	 * タッチイベント.
	 * @param isDown {bool} -- タッチ押し込み：真，タッチ押し込みの解除：偽
	 */
	public void OnPress(bool isDown)
	{
		// Only the press-down fires the event and the release is ignored, so one touch raises it
		// once.
		if (isDown) {
			this.OnPressDialog ();
		}
	}
}

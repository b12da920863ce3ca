/*
 * Shows an error as a modal IMGUI window over a dimmed screen and turns the player's choice into
 * calls on the error item. Show stores the error, sizes the window and raises the shared
 * NMaskDialog.IsShown flag. OnGUI then draws the mask and the window each frame until Hide clears
 * both flags. Retry runs the item's retry hook. Finish runs its finish hook and sends an
 * ErrorMessage with IsFinishing set to StoryHandler.
 */
using UnityEngine;
using Vapl;

/// <summary>
/// エラー時にエラーダイアログを表示するクラスとそれを呼び出すためのシングルトンから構成される.
/// </summary>
public class ErrorDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static ErrorDialog _Instance;

	private Rect _WindowRect;

	private bool _IsShown;

	private VError.Item _Error;

	public GUISkin ErrorSkin;

	/**
	 * このクラスのインスタンスを返す.
	 *
	 * このクラスではシングルトンパターンが利用されているので本メソッドでインスタンスを取得する.
	 * @return {ErrorDialog} -- このクラスのインスタンス
	 */
	public static ErrorDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(ErrorDialog)) as ErrorDialog;
		}

		return _Instance;
	}

	void Start()
	{
	}

	public void Show(Vapl.VError.Item error)
	{
		if (!_IsShown) {
			_IsShown = true;
		}

		// The window is half the screen and centred; on a 1280x720 screen this gives (320, 180,
		// 640, 360).
		_WindowRect = new Rect(Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2);
		_Error = error;

		NMaskDialog.IsShown = true;
	}

	public void Hide()
	{
		if (_IsShown) {
			_IsShown = false;
		}

		NMaskDialog.IsShown = false;
	}

	/**
	 * ダイアログ表示に必要な描画メソッド.
	 *
	 * このメソッドをここで実装しておくとUnityが勝手にメソッドを実行してくれる.
	 */
	void OnGUI()
	{
		if (_IsShown) {

			GuiDrawBackMask();

			// Assigning the returned rect back keeps whatever rect the window call returns from
			// one frame to the next.
			_WindowRect = GUI.ModalWindow(0, _WindowRect, DrawComponents, string.Empty, ErrorSkin.window);
		}
	}

	/**
	 * ダイアログ内の描画メソッド.
	 *
	 * リトライと終了のボタンの幅には設定のボタン幅の2倍，高さには設定のボタン高さを利用し，リトライボタンはダイアログの左端に，終了ボタンはダイアログの右端にそれぞれ余白サイズのマージンを作ってダイアログ下端に配置する.
	 * リトライボタンはリトライ可能な場合のみ表示する．
	 * メッセージはダイアログ中央に配置する．
	 * @param wid {int} -- ウィンドウID(このメソッドでは利用しない)
	 */
	private void DrawComponents(int wid)
	{
		GuiConfig config = GuiConfig.Singleton ();

		int height = config.ButtonHeight;
		int width = config.ButtonWidth * 2;
		int space = config.Space;

		ErrorSkin.label.fontSize = config.FontSize;
		ErrorSkin.button.fontSize = config.MiniFontSize;

		string text = _Error.ForJapanese;

		var yes = "リトライ";
		var no = "終了";

		if (VEnvironement.Singleton().IsAsciiCodeOnly) {
			text = _Error.ForEnglish;

			yes = "Retry";
			no = "Finish";
		}

		var message = new GuiCommunicator.ErrorMessage();

		GUI.Label(new Rect(_WindowRect.width / 8, _WindowRect.height / 4, _WindowRect.width * 0.75f, _WindowRect.height * 0.5f), text, ErrorSkin.label);

		// Positions are relative to the window. On a 1280x720 screen GuiConfig gives width 256,
		// height 64 and space 25, so retry sits at (25, 271) and finish at (359, 271).
		if(_Error.IsEnableRetry() && GUI.Button(new Rect(space, _WindowRect.height - space - height, width, height), yes, ErrorSkin.button))
		{
			_Error.InvokeRetry();
			Hide();
		}

		if(GUI.Button(new Rect(_WindowRect.width - width - space, _WindowRect.height - space - height, width, height), no, ErrorSkin.button))
		{
			_Error.InvokeFinish();

			message.IsFinishing = true;

			// Hide runs before the message is sent, so the mask flag is already off when
			// StoryHandler handles it.
			Hide();

			StoryHandler.Singleton().OnReceiveMessage(this, message);
		}
	}

	public void GuiDrawBackMask()
	{
		var oldColor = GUI.backgroundColor;

		GUI.backgroundColor = new Color(0, 0, 0, 0.5f);

		// A full-screen button with a half-transparent black tint dims everything behind the
		// window. The old colour is put back so later GUI calls are not tinted.
		GUI.Button(new Rect(0, 0, Screen.width, Screen.height), string.Empty, ErrorSkin.box);

		GUI.backgroundColor = oldColor;
	}
}

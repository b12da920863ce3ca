/*
 * Edits a copy of the handler's option. Show clones it, the On* methods change only the copy, and
 * OnClose saves the copy and sends it to StoryHandler as the message. Hiding any other way drops
 * the changes.
 */
using UnityEngine;

/// <summary>
/// 文字送り速度，振動，テキストの背景の濃さを選ぶGUI.
/// </summary>
class NOptionDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NOptionDialog _Instance;

	/**
	 * 編集中のオプション. 表示時にStoryHandlerのものをクローンする.
	 */
	private GuiCommunicator.OptionMessage _Option;

	public GameObject NguiObject;

	public static NOptionDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NOptionDialog)) as NOptionDialog;
		}

		return _Instance;
	}

	public void Start()
	{
		this.Hide ();
	}

	public void Show()
	{
		// Each Show makes a new clone, so edits from an earlier opening that was not closed with
		// OnClose are lost. The On* setters need Show to have run first, since _Option is null
		// until then.
		this._Option = StoryHandler.Singleton ().Option.Clone ();

		this.NguiObject.SetActive (true);
	}

	public void Hide()
	{
		this.NguiObject.SetActive (false);
	}

	public void OnManualLow()
	{
		this._Option.CurrentSpeed = GuiCommunicator.Speed.ManualLow;
	}

	public void OnManualNormal()
	{
		this._Option.CurrentSpeed = GuiCommunicator.Speed.ManualNormal;
	}

	public void OnManualHigh()
	{
		this._Option.CurrentSpeed = GuiCommunicator.Speed.ManualHigh;
	}

	public void OnAuto()
	{
		this._Option.ChangeManual2Auto ();
	}

	public void OnSkip()
	{
		this._Option.CurrentSpeed = GuiCommunicator.Speed.Skip;
	}

	public void OnBack()
	{
		this._Option.Change2Back ();
	}

	public void OnVibrate(bool enable)
	{
		this._Option.EnableVibrate = enable;
	}

	public void OnBackBoard(float alpha)
	{
		// Changes only the alpha of the board color, so 0.5 keeps the color and sets half opacity.
		this._Option.BackBoardColor.a = alpha;
	}

	/**
	 * 閉じるボタン. オプションを保存してメッセージで送る.
	 */
	public void OnClose()
	{
		this._Option.Save ();

		StoryHandler.Singleton ().OnReceiveMessage (this, this._Option);

		this.Hide ();
	}
}

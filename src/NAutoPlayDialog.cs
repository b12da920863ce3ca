/*
 * Shows which auto speed is active and cycles it on press. Show keeps the OptionMessage it is
 * given and lights the matching sprite. OnPress steps that same object to the next auto level,
 * sends it to StoryHandler and refreshes the sprites.
 */
using UnityEngine;

class NAutoPlayDialog : MonoBehaviour
{
	private const int FRAME_LIMIT = 360;

	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NAutoPlayDialog _Instance;

	private GuiCommunicator.OptionMessage _Option;

	private int _Frame;

	public GameObject NguiObject;

	public UISprite Speed1;
	public UISprite Speed2;
	public UISprite Speed3;

	public static NAutoPlayDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NAutoPlayDialog)) as NAutoPlayDialog;
		}

		return _Instance;
	}

	public void Start()
	{
		NAutoPlayDialog.Singleton ();

		this.Hide ();
	}

	public void Show(GuiCommunicator.OptionMessage option)
	{
		this._Option = option;
		this.SelectSpeedImage ();
	}

	public void Hide()
	{
		this.NguiObject.SetActive (false);
	}

	public void OnPress()
	{
		this._Option.ChangeNextAuto ();

		StoryHandler.Singleton ().OnReceiveMessage (this, this._Option);

		this.SelectSpeedImage ();
	}

	private void SelectSpeedImage()
	{
		this.NguiObject.SetActive (true);

		// At most one sprite is shown. A non-auto speed shows none, though the root object stays
		// active.
		this.Speed1.gameObject.SetActive (this._Option.CurrentSpeed == GuiCommunicator.Speed.AutoLow);
		this.Speed2.gameObject.SetActive (this._Option.CurrentSpeed == GuiCommunicator.Speed.AutoNormal);
		this.Speed3.gameObject.SetActive (this._Option.CurrentSpeed == GuiCommunicator.Speed.AutoHigh);
	}

	void Update()
	{
		if (!this.NguiObject.activeSelf) {
			return;
		}

		// Brightness pulses between 0.5 and 1.0. At 3 degrees a step one cycle takes 120 frames,
		// four seconds at the 30 fps GuiConfig sets.
		float sine = Mathf.Sin (this._Frame * Mathf.PI / 180);
		float value = sine * 0.25f + 0.75f;

		Color depth = new Color (value, value, value);

		this.Speed1.color = depth;
		this.Speed2.color = depth;
		this.Speed3.color = depth;

		this._Frame += 3;
		this._Frame = this._Frame % NAutoPlayDialog.FRAME_LIMIT;
	}
}

/*
 * Shows or hides its object and, while the object is active, pulses the background sprite's
 * brightness each frame.
 */
using UnityEngine;

class NBackwardDialog : MonoBehaviour
{
	private const int FRAME_LIMIT = 360;

	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NBackwardDialog _Instance;

	private int _Frame;

	public GameObject NguiObject;

	public UISprite NguiBackground;

	public static NBackwardDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NBackwardDialog)) as NBackwardDialog;
		}

		return _Instance;
	}

	public void Start()
	{
		NBackwardDialog.Singleton ();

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

	void Update()
	{
		if (!this.NguiObject.activeSelf) {
			return;
		}

		// Uses the same 0.5 to 1.0 pulse as the auto-play dialog but at 10 degrees a step, so one
		// cycle is 36 frames, about 1.2 seconds at 30 fps.
		float sine = Mathf.Sin (this._Frame * Mathf.PI / 180);
		float value = sine * 0.25f + 0.75f;

		this.NguiBackground.color = new Color(value, value, value);

		this._Frame += 10;
		this._Frame = this._Frame % NBackwardDialog.FRAME_LIMIT;
	}
}

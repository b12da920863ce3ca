/*
 * Shows or hides an image that, while active, rotates about z in 45-degree steps.
 */
using UnityEngine;

class NLoadingDialog : MonoBehaviour
{
	private const int ANGLE_LIMIT = 360;

	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NLoadingDialog _Instance;

	private int _Angle;

	public GameObject NguiObject;

	public UISprite Image;

	public static NLoadingDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NLoadingDialog)) as NLoadingDialog;
		}

		return _Instance;
	}

	public void Start()
	{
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

		this._Angle += 9;
		this._Angle = this._Angle % NLoadingDialog.ANGLE_LIMIT;

		Vector3 euler = this.Image.transform.localRotation.eulerAngles;
		// Integer division snaps the angle down to a multiple of 45, so 99 becomes 90. At 9
		// degrees a frame each of the 8 positions is held for 5 frames.
		euler.z = this._Angle / 45 * 45;

		this.Image.transform.localRotation = Quaternion.Euler (euler);
	}
}

/*
 * Show writes score/branch score into the label and activates the object; Update counts the time
 * and hides it once SHOW_SECONDS has passed.
 */
using UnityEngine;

/// <summary>
/// ストーリー開始時に好感度を2秒間表示するGUI.
/// </summary>
class NLoveDialog : MonoBehaviour
{
	private const float SHOW_SECONDS = 2.0f;

	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NLoveDialog _Instance;

	private float _Time;

	public GameObject NguiObject;

	public UILabel Label;

	public static NLoveDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NLoveDialog)) as NLoveDialog;
		}

		return _Instance;
	}

	public void Start()
	{
		this.NguiObject.SetActive (false);
	}

	/**
	 * 好感度を表示する.
	 * @param score {int} -- 好感度，負の値(ホストから来なかった)なら何もしない
	 * @param branchScore {int} -- 分岐の基準となる好感度
	 */
	public void Show(int score, int branchScore)
	{
		if (score < 0) {
			return;
		}

		// For example, Show(3, 5) displays "3/5". Calling Show again while it is shown restarts
		// the two seconds.
		this.Label.text = score + "/" + branchScore;
		this._Time = 0;

		this.NguiObject.SetActive (true);
	}

	public bool IsShowing()
	{
		return this.NguiObject.activeSelf;
	}

	void Update()
	{
		if (!this.IsShowing ()) {
			return;
		}

		this._Time += Time.deltaTime;

		// Hides on the first frame at or past 2 seconds, so the time shown is rounded up to a
		// whole frame.
		if (this._Time >= NLoveDialog.SHOW_SECONDS) {
			this.NguiObject.SetActive (false);
		}
	}
}

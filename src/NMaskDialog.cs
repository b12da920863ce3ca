/*
 * Copies the static IsShown flag, which other code such as ErrorDialog sets, into its object's
 * active state once per frame.
 */
using UnityEngine;

class NMaskDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NMaskDialog _Instance;

	public static bool IsShown = false;

	public GameObject NguiObject;

	public static NMaskDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NMaskDialog)) as NMaskDialog;
		}

		return _Instance;
	}

	public void Start()
	{
		NMaskDialog.Singleton ();

		// Starts hidden. If the flag is already true, the next Update shows it.
		this.NguiObject.SetActive (false);
	}

	public void Update()
	{
		if (this.NguiObject.activeSelf != NMaskDialog.IsShown) {
			this.NguiObject.SetActive (NMaskDialog.IsShown);
		}
	}
}

/*
 * A sign with no logic of its own: Show and Hide only toggle NguiObject, Start hides it, and
 * Singleton finds and caches the one instance.
 */
using UnityEngine;

/// <summary>
/// スキップ中を示すサイン.
/// </summary>
class NSkipDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NSkipDialog _Instance;

	public GameObject NguiObject;

	public static NSkipDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NSkipDialog)) as NSkipDialog;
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
}

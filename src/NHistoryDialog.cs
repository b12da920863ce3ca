/*
 * Pages through a list of past texts one entry at a time. Show opens at the last entry. The
 * previous and next buttons or a horizontal swipe move the index, and UpdateText clamps it,
 * toggles the buttons and picks the text. The label rect is measured on the first OnGUI because
 * that needs Camera.current; until then UpdateText only records the index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 過去のログを閲覧できるGUI.
/// </summary>
class NHistoryDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NHistoryDialog _Instance;

	private List<String> _Texts;

	private int _TextsIndex;

	private string _Current;

	public GameObject NguiObject;

	public GameObject NguiPrevious;

	public GameObject NguiNext;

	public UILabel LabelComponent;

	public GUIStyle FontStyle;

	private Rect _LabelRect;

	/// <summary>
	/// Starts true so drags are ignored until a press arms it, and each press allows one page turn.
	/// </summary>
	private bool _IsSwiped = true;

	public static NHistoryDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NHistoryDialog)) as NHistoryDialog;
		}

		return _Instance;
	}

	/**
	 * 現在表示中かを返す.
	 */
	public bool IsShown()
	{
		return this.NguiObject.activeSelf;
	}

	/**
	 * 初期化.
	 *
	 * ダイアログを非表示にし，フォントとラベルを初期化する.
	 */
	void Start()
	{
		NHistoryDialog.Singleton ();

		this.Hide ();
		this.FontStyle.font = GuiConfig.Singleton ().DefaultFont;
		this.LabelComponent.text = string.Empty;
	}

	public void Show(List<string> texts)
	{
		this.NguiObject.SetActive(true);

		this._Texts = texts;

		this.UpdateText (texts.Count - 1);
	}

	public void Hide()
	{
		this.NguiObject.SetActive(false);
	}

	private void UpdateText(int index)
	{
		if (index < 0) {
			index = 0;
		}

		// On an empty list the index ends at -1, the lookup throws, and the catch shows an empty
		// string.
		if (index >= this._Texts.Count) {
			index = this._Texts.Count - 1;
		}

		this._TextsIndex = index;

		// Before measuring, only the index is kept. InitializeLabelRect calls this again once the
		// rect is set, which fills in the buttons and the text.
		if (!this.IsInitializedLabelRect()) {
			return;
		}

		if (this._TextsIndex == 0) {
			this.NguiPrevious.SetActive(false);
		} else {
			this.NguiPrevious.SetActive(true);
		}

		if (this._TextsIndex == this._Texts.Count - 1) {
			this.NguiNext.SetActive(false);
		} else {
			this.NguiNext.SetActive(true);
		}

		try {
			this._Current = this._Texts [index];

			if (VGuiLabel.AreOneByteCharacters) {
				this._Current = VGuiLabel.AddNewLine (this._LabelRect, this._Current, this.FontStyle);
			}
		} catch {
			this._Current = string.Empty;
		}
	}

	public void OnPrevious()
	{
		this.UpdateText (this._TextsIndex - 1);
	}

	public void OnNext()
	{
		this.UpdateText (this._TextsIndex + 1);
	}

	public void OnClose()
	{
		this.Hide();
	}

	void OnGUI()
	{
		if (!this.NguiObject.activeSelf) {
			return;
		}

		this.InitializeLabelRect ();

		VGuiLabel.Show (this._LabelRect, this._Current, this.FontStyle);
	}

	private void InitializeLabelRect()
	{
		if (this.IsInitializedLabelRect ()) {
			return;
		}

		Vector3 labelPos = Camera.current.WorldToScreenPoint(this.LabelComponent.gameObject.transform.position);
		Vector3 previousPos = Camera.current.WorldToScreenPoint(this.NguiPrevious.transform.position);
		Vector3 nextPos = Camera.current.WorldToScreenPoint(this.NguiNext.transform.position);

		// Width is 85% of the gap between the two buttons, and height is twice the label's rise
		// above the previous button. An 800-pixel gap and a 300-pixel rise give 680x600 and font
		// size 50.
		float width = (nextPos.x - previousPos.x) * 0.85f;
		float height = (labelPos.y - previousPos.y) * 2;

		this._LabelRect = new Rect(labelPos.x, labelPos.y - height, width, height);

		this.FontStyle.fontSize = (int)(height / 12);

		print (this._LabelRect);

		this.UpdateText (this._TextsIndex);
	}

	private bool IsInitializedLabelRect()
	{
		if (this._LabelRect.width == 0) {
			return false;
		}

		return true;
	}

	/**
	 * タッチイベント.
	 * @param isDown {bool} -- タッチ押し込み：真，タッチ押し込みの解除：偽
	 */
	public void OnPress(bool isDown)
	{
		if (isDown) {
			this._IsSwiped = false;
		}
	}

	public void OnDrag(Vector2 delta)
	{
		if (this._IsSwiped) {
			return;
		}

		// The first drag after a press uses up the swipe even when delta.x is too small to turn a
		// page.
		this._IsSwiped = true;

		// A drag of 5 or less on x moves neither way.
		if (delta.x > 5.0f) {
			this.OnPrevious ();
		}

		if (delta.x < -5.0f) {
			this.OnNext ();
		}
	}
}

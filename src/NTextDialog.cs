/*
 * Streams text using a fractional character count. Show resets the count, Update adds StreamSpeed
 * characters per second until the count reaches the length, and OnGUI draws the prefix of that
 * length. SetFullText jumps to the end and records the time, and IsFullTextShown checks that time
 * against StreamWait so callers can tell when the pause after the text is over. Write and
 * ShowFullText reach the full state at once.
 */
using UnityEngine;
using Vapl4b;

/// <summary>
/// 小説テキストを表示するGUI. テキストは一文字ずつ流れるように表示する.
/// </summary>
class NTextDialog : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static NTextDialog _Instance;

	private string _Text = string.Empty;

	/**
	 * 表示済みの文字数.
	 */
	private float _Count;

	/**
	 * 全文が表示された時刻.
	 */
	private float _FullTime;

	public GameObject NguiObject;

	public UISprite Board;

	public GUIStyle FontStyle = new GUIStyle();

	/**
	 * 1秒に流す文字数.
	 */
	public float StreamSpeed;

	/**
	 * 全文表示後の待ち時間(1/100秒).
	 */
	public float StreamWait;

	public Rect TextAreaOrigin;

	public static NTextDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(NTextDialog)) as NTextDialog;
		}

		return _Instance;
	}

	void Start()
	{
		this.HideSoon ();
		this.FontStyle.font = GuiConfig.Singleton ().DefaultFont;
	}

	/**
	 * テキストを最初から流して表示する.
	 * @param text {ArticleText} -- 表示するテキスト，nullを渡すと非表示にする
	 */
	public void Show(ArticleText text)
	{
		if (text == null) {
			this.HideSoon ();
			return;
		}

		this.NguiObject.SetActive (true);

		this._Text = text.Text;
		this._Count = 0;
		// For empty text the count already equals the length, so SetFullText never runs and the
		// pause is measured from this time.
		this._FullTime = Time.time;
	}

	/**
	 * テキストを一度に全部表示する.
	 */
	public void Write(string text)
	{
		this._Text = text;
		this.SetFullText ();
	}

	/**
	 * 流している途中なら全文を表示して偽を返す. すでに全文表示なら真を返す.
	 */
	public bool ShowFullText()
	{
		if (this.IsFullText ()) {
			return true;
		}

		this.SetFullText ();

		return false;
	}

	/**
	 * 全文が表示されてから待ち時間が過ぎたかを返す.
	 */
	public bool IsFullTextShown()
	{
		// StreamWait is in hundredths of a second, so 150 means 1.5 seconds after the full text
		// appears.
		return this.IsFullText () && Time.time - this._FullTime >= this.StreamWait / 100;
	}

	public bool IsShown()
	{
		return this.NguiObject.activeSelf;
	}

	public void HideSoon()
	{
		this.NguiObject.SetActive (false);
	}

	public void SetBackgroundColor(Color color)
	{
		this.Board.color = color;
	}

	void Update()
	{
		if (!this.IsShown () || this.IsFullText ()) {
			return;
		}

		// For example, StreamSpeed 20 at 60 frames per second adds about 0.33 per frame, which is
		// one new character every three frames.
		this._Count += this.StreamSpeed * Time.deltaTime;

		if (this._Count >= this._Text.Length) {
			this.SetFullText ();
		}
	}

	void OnGUI()
	{
		if (!this.IsShown ()) {
			return;
		}

		this.FontStyle.fontSize = GuiConfig.Singleton ().FontSize;

		string text = this._Text;

		// Wrapping keeps the length, so the shown part is cut from the wrapped text.
		if (VGuiLabel.AreOneByteCharacters) {
			text = VGuiLabel.AddNewLine (this.TextAreaOrigin, text, this.FontStyle);
		}

		// The count is truncated and capped at the wrapped text's length, so a count of 7.9 shows
		// 7 characters.
		VGuiLabel.Show (this.TextAreaOrigin, text.Substring (0, (int)System.Math.Min (this._Count, text.Length)), this.FontStyle);
	}

	private bool IsFullText()
	{
		return this._Count >= this._Text.Length;
	}

	private void SetFullText()
	{
		this._Count = this._Text.Length;
		this._FullTime = Time.time;
	}
}

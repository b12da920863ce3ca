/*
 * Holds layout numbers computed from the screen and the splash texture. Start sets the button,
 * close-button, space and padding sizes from the screen width. FitDisplay, given a VConfig, lays
 * out the background, sets every listed camera's viewport, and derives the text area and the font
 * sizes from the background height. Those values stay zero until FitDisplay runs.
 */
using UnityEngine;
using Util;
using Vapl;

/// <summary>
/// GUI描画のための見た目に関する指定を集めてアクセスしやすくしたシングルトン.
/// StoryHandlerがコンフィグを読み込んだ時点で必要な値が正しくなるので値を参照するタイミングに注意する．
/// </summary>
public class GuiConfig : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 *
	 * シングルトンパターンを利用して唯一のインスタンスにアクセスするのは便宜，利便性保持のため(TM)
	 * である.
	 */
	private static GuiConfig _Instance;

	public Camera[] Cameras;

	public Texture2D SplashImage;

	public Texture2D MaskImage;

	public Font DefaultFont;

	public int BigFontSize { get; private set; }

	/**
	 * 標準フォントのフォントサイズ.
	 */
	public int FontSize { get; private set; }

	/**
	 * 小さいフォントのフォントサイズ.
	 */
	public int MiniFontSize { get; private set; }

	/**
	 * ゲーム画面上に配置されるダイアログボタンの高さ.
	 */
	public int ButtonHeight { get; private set; }

	/**
	 * ゲーム画面上に配置されるダイアログボタンの幅.
	 */
	public int ButtonWidth { get; private set; }

	/**
	 * X印の大きさ.
	 */
	public int CloseButtonSize { get; private set; }

	/**
	 * 空白の大きさ.
	 */
	public int Space { get; private set; }

	/**
	 * 余白の大きさ.
	 */
	public int Padding { get; private set; }

	/**
	 * 小説テキスト表示エリアを示すRect．
	 */
	public Rect TextAreaRect { get; set; }

	public Rect TextMaskRect { get; set; }

	public Rect BackgroundRect { get; private set; }

	public Rect CameraRect { get; private set; }

	/**
	 * このクラスのインスタンスを返す.
	 *
	 * このクラスではシングルトンパターンが利用されているので本メソッドでインスタンスを取得する.
	 * @return {GuiConfig} -- このクラスのインスタンス
	 */
	public static GuiConfig Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(GuiConfig)) as GuiConfig;
		}

		return _Instance;
	}

	/**
	 * 各種値の初期値を設定するメソッド.
	 *
	 * 画面幅を基準にボタンや余白の大きさを設定する．
	 */
	void Start()
	{
		// On a 1280-wide screen this gives buttons of 128x64, a close button of 76, space 25 and
		// padding 38; the int casts truncate.
		this.ButtonWidth = (int)(Screen.width * 0.1);
		this.ButtonHeight = (int)(Screen.width * 0.05);
		this.CloseButtonSize = (int)(Screen.width * 0.06);
		this.Space = (int)(Screen.width * 0.02);
		this.Padding = (int)(Screen.width * 0.03);

		Application.targetFrameRate = 30;
	}

	public void FitDisplay(VConfig config)
	{
		var textureSize = new Vector2 (this.SplashImage.width, this.SplashImage.height);

		if (config.DisplayFit == VConfig.DisplayFitCode.HEIGHT) {
			// Fills the height and centres horizontally by the splash aspect. A 1920x1080 splash
			// on a 1280x960 screen gives width about 1707 and x about -213, which cuts off the
			// sides.
			float visibleWidth = Screen.height * textureSize.x / textureSize.y;

			this.BackgroundRect = new Rect (
				x: (Screen.width - visibleWidth) / 2,
				y: 0,
				width: visibleWidth,
				height: Screen.height
			);
		} else if (config.DisplayFit == VConfig.DisplayFitCode.WIDTH) {
			// The same splash fitted by width gives height 720 and y 120 on that screen.
			float visibleHeight = Screen.width * textureSize.y / textureSize.x;

			this.BackgroundRect = new Rect (
				x: 0,
				y: (Screen.height - visibleHeight) / 2,
				width: Screen.width,
				height: visibleHeight
			);
		} else if (config.DisplayFit == VConfig.DisplayFitCode.NONE || config.DisplayFit == VConfig.DisplayFitCode.WIDTH_HEIGHT) {
			this.BackgroundRect = new Rect (
				x: 0,
				y: 0,
				width: Screen.width,
				height: Screen.height
			);
		}

		// Any other code keeps the previous BackgroundRect. The viewport is that rect divided by
		// the screen size, so the WIDTH example gives (0, 0.125, 1, 0.75).
		this.CameraRect = new Rect (
			x: this.BackgroundRect.xMin / Screen.width,
			y: this.BackgroundRect.yMin / Screen.height,
			width: this.BackgroundRect.width / Screen.width,
			height: this.BackgroundRect.height / Screen.height
		);

		for (int i = 0; i < this.Cameras.Length; i++) {
			this.Cameras [i].rect = this.CameraRect;
		}

		// With a 720-high background the text area is 792x180, starts at x 244 and ends at the
		// background's bottom edge.
		int textAreaWidth = (int)(this.BackgroundRect.height * 1.1f);
		int textAreaHeight = (int)(this.BackgroundRect.height * 0.25f);

		this.TextAreaRect = new Rect ((Screen.width - textAreaWidth) / 2, this.BackgroundRect.yMax - textAreaHeight, textAreaWidth, textAreaHeight);
		this.TextMaskRect = new Rect (0, this.TextAreaRect.y, Screen.width, this.TextAreaRect.height);

		// A 720-high background gives font sizes 50, 36 and 28.
		this.BigFontSize = (int)(this.BackgroundRect.height * 0.07f);
		this.FontSize = (int)(this.BackgroundRect.height * 0.05f);
		this.MiniFontSize = (int)(this.BackgroundRect.height * 0.04f);

		VLog.Singleton ().Info = "FontSize=" + this.FontSize + ", MiniFontSize=" + this.MiniFontSize;
	}

	public Vector3 GetAdjustScale()
	{
		// Each axis is at least 1, so the scale exceeds 1 only when the background overflows the
		// screen, as in the HEIGHT example where x is about 1.33.
		return new Vector3 (
			x: Mathf.Max (1, this.CameraRect.width),
			y: Mathf.Max (1, this.CameraRect.height),
			z: 0
		);
	}
}

/*
 * Setup puts an image's texture from TextureManager on the GUITexture beside it, sizes it from the
 * background rectangle, and starts a fade when the name changes. Update then raises the alpha to 1
 * over FADE_SECONDS.
 */
using UnityEngine;
using Vapl4b;

/// <summary>
/// 画像スロットひとつ分の表示. 横のGUITextureに画像を貼り，新しい画像はフェードインさせる.
/// </summary>
public class ImageEffect : MonoBehaviour
{
	private const float FADE_SECONDS = 0.3f;

	private string _Name;

	private float _Alpha = 1;

	/**
	 * 画像を設定する.
	 * @param image {ArticleImage} -- 表示する画像，nullを渡すと非表示にする
	 */
	public void Setup(ArticleImage image)
	{
		GUITexture gui = this.GetComponent<GUITexture>();

		if (image == null) {
			gui.texture = null;
			this._Name = null;
			this._Alpha = 1;
			return;
		}

		gui.texture = TextureManager.Singleton().Get(image.Name);

		float widthScale = 1;
		float heightScale = 1;

		// Only the last ActFix among the units sets the scale; with no ActFix, the image fills the
		// background rectangle.
		foreach (Unit unit in image.Units) {
			ActFix fix = unit as ActFix;

			if (fix != null) {
				widthScale = fix.WidthScale;
				heightScale = fix.HeightScale;
			}
		}

		Rect background = GuiConfig.Singleton().BackgroundRect;

		// For example, a 960x640 background with scales 0.5 and 1 gives a 480x640 inset at the
		// background's origin.
		gui.pixelInset = new Rect(background.x, background.y, background.width * widthScale, background.height * heightScale);

		// Only a new name fades in; the same image again stays as it is.
		if (image.Name != this._Name) {
			this._Name = image.Name;
			this._Alpha = 0;
		}

		gui.color = new Color(1, 1, 1, this._Alpha);
	}

	/**
	 * フェード中かを返す.
	 */
	public bool IsActive()
	{
		return this._Alpha < 1;
	}

	void Update()
	{
		if (!this.IsActive()) {
			return;
		}

		this._Alpha = System.Math.Min(1, this._Alpha + Time.deltaTime / ImageEffect.FADE_SECONDS);

		this.GetComponent<GUITexture>().color = new Color(1, 1, 1, this._Alpha);
	}
}

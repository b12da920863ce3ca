/*
 * On makes the sprite opaque white and activates it; Update then lowers the alpha to 0 over 0.3
 * seconds.
 */
using UnityEngine;

/// <summary>
/// 白いスプライトで行うフラッシュ.
/// </summary>
public class FlashEffect : MonoBehaviour
{
	private const float SECONDS = 0.3f;

	/**
	 * このクラスのインスタンス.
	 */
	private static FlashEffect _Instance;

	private float _Time;

	public GameObject NguiObject;

	public UISprite Sprite;

	public static FlashEffect Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(FlashEffect)) as FlashEffect;
		}

		return _Instance;
	}

	void Start()
	{
		this.Off();
	}

	/**
	 * 白を0.3秒かけて透明にする.
	 */
	public void On()
	{
		this._Time = 0;
		this.Sprite.color = new Color(1, 1, 1, 1);
		this.NguiObject.SetActive(true);
	}

	public void Off()
	{
		this.NguiObject.SetActive(false);
	}

	void Update()
	{
		if (!this.NguiObject.activeSelf || this._Time >= FlashEffect.SECONDS) {
			return;
		}

		this._Time += Time.deltaTime;

		// Alpha falls linearly, so at 0.15 s it is 0.5, and Max stops it going below 0 on the last
		// frame. The object stays active after the fade until Off is called.
		this.Sprite.color = new Color(1, 1, 1, System.Math.Max(0, 1 - this._Time / FlashEffect.SECONDS));
	}
}

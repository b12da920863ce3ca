/*
 * Animates one full-screen sprite over SECONDS. On picks a type and resets the clock, Update
 * advances the clock each frame while IsActive, and Apply turns progress from 0 to 1 into a cover
 * amount.
 */
using UnityEngine;

/// <summary>
/// 画面全体を覆うスプライトで行うフェードとシャッター.
/// </summary>
public class BlindEffect : MonoBehaviour
{
	private const float SECONDS = 1.0f;

	public enum TypeCode
	{
		NONE,
		SHUTTER_IN,
		SHUTTER_OUT,
		FADE_IN,
		FADE_OUT
	}

	/**
	 * このクラスのインスタンス.
	 */
	private static BlindEffect _Instance;

	private TypeCode _Type;

	private float _Time;

	public GameObject NguiObject;

	public UISprite Sprite;

	public static BlindEffect Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(BlindEffect)) as BlindEffect;
		}

		return _Instance;
	}

	void Start()
	{
		this.Off();
	}

	/**
	 * 1秒かけて画面を閉じる(FADE_OUT, SHUTTER_IN)か開く(FADE_IN, SHUTTER_OUT).
	 */
	public void On(TypeCode type)
	{
		this._Type = type;
		this._Time = 0;
		this.NguiObject.SetActive(true);
		this.Apply(0);
	}

	public void Off()
	{
		this._Type = TypeCode.NONE;
		this.NguiObject.SetActive(false);
	}

	public bool IsActive()
	{
		// Once the second has passed, the sprite keeps its last state and the object stays active;
		// only Off resets the type.
		return this._Type != TypeCode.NONE && this._Time < BlindEffect.SECONDS;
	}

	void Update()
	{
		if (!this.IsActive()) {
			return;
		}

		this._Time += Time.deltaTime;

		this.Apply(System.Math.Min(1, this._Time / BlindEffect.SECONDS));
	}

	private void Apply(float progress)
	{
		// Cover rises with progress for FADE_OUT and SHUTTER_IN and falls for the other types: at
		// progress 0.25, FADE_OUT gives alpha 0.25 and FADE_IN gives 0.75.
		float cover = (this._Type == TypeCode.FADE_OUT || this._Type == TypeCode.SHUTTER_IN) ? progress : 1 - progress;

		// Fades change the sprite's alpha, shutters its height.
		if (this._Type == TypeCode.FADE_IN || this._Type == TypeCode.FADE_OUT) {
			this.Sprite.color = new Color(0, 0, 0, cover);
		} else {
			this.Sprite.color = Color.black;
			this.Sprite.transform.localScale = new Vector3(1, cover, 1);
		}
	}
}

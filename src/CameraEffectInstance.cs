/*
 * Generic base that gives each camera effect type its own cached instance, because the static
 * field is separate for each T. On and Off only flip the component's enabled flag, and Start turns
 * the effect off.
 */
using UnityEngine;

/// <summary>
/// カメラの画像エフェクト. On/Offでコンポーネントの有効・無効を切り替える(描画はカメラ側).
/// </summary>
public class CameraEffectInstance<T> : MonoBehaviour where T : CameraEffectInstance<T>
{
	/**
	 * このクラスのインスタンス.
	 */
	private static T _Instance;

	public static T Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(T)) as T;
		}

		return _Instance;
	}

	void Start()
	{
		this.Off();
	}

	public void On()
	{
		this.enabled = true;
	}

	public void Off()
	{
		this.enabled = false;
	}
}

public class NoiseEffectInstance : CameraEffectInstance<NoiseEffectInstance>
{
}

public class TwirlEffectInstance : CameraEffectInstance<TwirlEffectInstance>
{
}

public class SepiaEffectInstance : CameraEffectInstance<SepiaEffectInstance>
{
}

public class GrayEffectInstance : CameraEffectInstance<GrayEffectInstance>
{
}

using UnityEngine;
using Vapl4b;

/// <summary>
/// 横のParticleSystemを動かすパーティクルエフェクト.
/// </summary>
public class ParticleEffect<T> : MonoBehaviour where T : ParticleEffect<T>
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

	/**
	 * パーティクルを出す.
	 * @param texture {Texture} -- パーティクルのテクスチャ
	 * @param act {ActParticles} -- nullを渡すと止める
	 */
	public void On(Texture texture, ActParticles act)
	{
		if (act == null) {
			this.Off();
			return;
		}

		ParticleSystem particles = this.GetComponent<ParticleSystem>();

		particles.material.mainTexture = texture;

		// Already playing particles go on without a restart.
		if (!particles.isPlaying) {
			particles.Play();
		}
	}

	public void Off()
	{
		this.GetComponent<ParticleSystem>().Stop();
	}
}

public class DropEffect : ParticleEffect<DropEffect>
{
}

public class SmokeEffect : ParticleEffect<SmokeEffect>
{
}

public class RainEffect : ParticleEffect<RainEffect>
{
}

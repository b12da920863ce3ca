/*
 * Keeps one instance, found by type and cached. SetConfig mutes the AudioSource beside it only
 * when EnableBgm is FALSE; any other Tribool value unmutes it.
 */
using UnityEngine;
using Vapl;

/// <summary>
/// 効果音の再生. BGMを切ったときは横のAudioSourceを消音する.
/// </summary>
public class AudioEffectPlayer : MonoBehaviour
{
	/**
	 * このクラスのインスタンス.
	 */
	private static AudioEffectPlayer _Instance;

	public static AudioEffectPlayer Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType (typeof(AudioEffectPlayer)) as AudioEffectPlayer;
		}

		return _Instance;
	}

	public void SetConfig(VConfig config)
	{
		this.GetComponent<AudioSource>().mute = config.EnableBgm == VConfig.Tribool.FALSE;
	}
}

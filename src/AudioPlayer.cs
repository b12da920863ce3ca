/*
 * Loops a named sound from its downloaded file on the AudioSource beside it, and remembers the
 * last requested name so that a repeat request does nothing.
 */
using UnityEngine;
using Vapl;
using Vapl4b;

/// <summary>
/// BGMの再生. 横のAudioSourceで，ダウンロードしたファイルをループ再生する.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
	public AudioDownload Download;

	private string _Name;

	public void SetConfig(VConfig config)
	{
		this.GetComponent<AudioSource>().mute = config.EnableBgm == VConfig.Tribool.FALSE;
	}

	/**
	 * 指定したサウンドを再生する.
	 * @param sound {ArticleSound} -- 再生するサウンド，nullを渡すと停止する．再生中と同じ名前ならそのまま
	 */
	public void Play(ArticleSound sound)
	{
		if (sound == null) {
			this.Unload();
			return;
		}

		if (sound.Name == this._Name) {
			return;
		}

		AudioSource source = this.GetComponent<AudioSource>();

		// The name is stored before the path check, so a sound with no downloaded file is not
		// retried by a later Play of the same name until Unload or a different name clears it.
		this._Name = sound.Name;

		string path = this.Download.GetPath(sound.Name);

		if (path == null) {
			source.Stop();
			return;
		}

		source.clip = new WWW("file://" + path).GetAudioClip(false);
		source.loop = true;
		source.Play();
	}

	public void Unload()
	{
		AudioSource source = this.GetComponent<AudioSource>();

		source.Stop();
		source.clip = null;

		this._Name = null;
	}
}

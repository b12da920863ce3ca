/*
 * Looks a name up first among registered textures, then among story images already decoded, and
 * only then decodes the story's bytes and caches the result. Build sets the story to decode from,
 * and Clear drops only the decoded textures.
 */
using System.Collections.Generic;
using UnityEngine;
using Vapl4b;

/// <summary>
/// 名前でテクスチャを引けるようにしたもの. 登録したテクスチャはずっと残り，ストーリーの画像は初回の利用時にデコードされる.
/// </summary>
public class TextureManager
{
	/**
	 * このクラスのインスタンス.
	 */
	private static TextureManager _Instance;

	private Dictionary<string, Texture2D> _Statics = new Dictionary<string, Texture2D>();

	private Dictionary<string, Texture2D> _Decoded = new Dictionary<string, Texture2D>();

	private VStory4 _Story;

	public static TextureManager Singleton()
	{
		if (_Instance == null) {
			_Instance = new TextureManager();
		}

		return _Instance;
	}

	public void StaticRegister(Texture2D texture, string name)
	{
		this._Statics[name] = texture;
	}

	public void Build(VStory4 story)
	{
		this._Story = story;
	}

	/**
	 * 名前のテクスチャを返す.
	 * @return {Texture2D} -- 登録したもの，なければストーリーの画像，どちらでもなければnull
	 */
	public Texture2D Get(string name)
	{
		Texture2D texture;

		// A registered name wins over a story image with the same name.
		if (this._Statics.TryGetValue(name, out texture) || this._Decoded.TryGetValue(name, out texture)) {
			return texture;
		}

		byte[] bytes;

		if (this._Story == null || !this._Story.Images.TryGetValue(name, out bytes)) {
			return null;
		}

		// 2x2 is only the starting size; LoadImage resizes the texture to the decoded image.
		texture = new Texture2D(2, 2);
		texture.name = name;
		texture.LoadImage(bytes);

		this._Decoded[name] = texture;

		return texture;
	}

	/**
	 * デコードしたストーリーの画像を手放す. 登録したテクスチャは残る.
	 */
	public void Clear()
	{
		this._Decoded.Clear();
	}
}

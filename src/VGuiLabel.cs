/*
 * Draws label text with Unity's immediate-mode GUI. It can also pre-wrap text by measuring each
 * growing line with the given style, one word at a time.
 */
using System.Text;
using UnityEngine;
using Vapl;

/// <summary>
/// テキストの描画. 1バイト文字のテキストは幅に合わせて空白で改行する.
/// </summary>
public static class VGuiLabel
{
	public static bool AreOneByteCharacters
	{
		get {
			return VEnvironement.Singleton().IsAsciiCodeOnly;
		}
	}

	/**
	 * 空白を改行に替えて，どの行もrectの幅に収まるようにする. 文字数は変わらない.
	 */
	public static string AddNewLine(Rect rect, string text, GUIStyle style)
	{
		string[] paragraphs = text.Split('\n');

		for (int p = 0; p < paragraphs.Length; p++) {
			string[] words = paragraphs[p].Split(' ');
			var wrapped = new StringBuilder();
			string line = words[0];

			for (int i = 1; i < words.Length; i++) {
				// Breaks only go at spaces, so a single word wider than the rect stays whole on
				// its own line.
				if (style.CalcSize(new GUIContent(line + " " + words[i])).x > rect.width) {
					wrapped.Append(line).Append('\n');
					line = words[i];
				} else {
					line += " " + words[i];
				}
			}

			paragraphs[p] = wrapped.Append(line).ToString();
		}

		return string.Join("\n", paragraphs);
	}

	public static void Show(Rect rect, string text, GUIStyle style)
	{
		GUI.Label(rect, text, style);
	}
}

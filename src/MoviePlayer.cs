/*
 * Plays an article's movie full screen from the MovieDownload path, skipping a request for the
 * path it last played.
 */
using UnityEngine;
using Util;
using Vapl4b;

/// <summary>
/// Movieのフルスクリーンでの表示を行うクラス.
/// </summary>
class MoviePlayer
{
	public MovieDownload Download;

	private string _Path;

	/**
	 * 指定したMovieを再生する．
	 * @param {ArticleMovie} movie -- 再生するムービー，nullを渡すと再生パスを解除する
	 */
	public void Play(ArticleMovie movie)
	{
		if (this.Download == null) {
			return;
		}

		// Clearing the path on null lets the same movie play again on its next request. An empty
		// path is recorded but plays nothing.
		if (movie == null) {
			this._Path = null;
			return;
		} else {
			string path = this.Download.GetPath (movie.Name);

			if (path == this._Path) {//既に同じムービーが再生中なので何もしない
				return;
			}

			this._Path = path;//再生するムービーの更新
		}

		if (!string.IsNullOrEmpty (this._Path)) {
			VLog.Singleton ().Info = "MovieDownload.Play(): " + this._Path;

			Handheld.PlayFullScreenMovie(
				path: this._Path,
				bgColor: Color.black,
				controlMode: FullScreenMovieControlMode.Hidden
			);
		}
	}
}

/*
 * Holds the parameter set passed around during a story session: server paths and keys, scenario
 * ids, next-step ids, tri-state flags, scores and display settings. Parse fills fields from a JSON
 * string or an already decoded dictionary, Merge overlays only the set values of another instance,
 * and ToJson writes a subset back under the same keys. ClearScenario resets the per-scenario
 * fields between plays. Validity checks decide whether the current and next scenario ids are
 * usable, and IsDebug combines a server URL check with the app's package name, which is fetched
 * once and cached in a static field shared by all instances.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Util;

namespace Vapl
{
    /// <summary>
    /// Vapl(Story) 用の共通パラメータ
    /// </summary>
    public class VConfig
    {
        public const string PLAY_CHECK_CGI = "cgi-bin/appli/appli_user_play_check.cgi";
        public const string FOLLOW_SCENARIO_CGI = "cgi-bin/appli/appli_get_follow_scenario.cgi";
        public const string REPORT_ERROR_CGI = "cgi-bin/appli/appli_errorreport_handler.cgi";
        /// <summary>
        /// Format string with two placeholders; callers supply both values.
        /// </summary>
        public const string STORY_CGI = "script/{0}/{1}.bytes";

        public const string TEMP_DIR = "temp_dir";
        /// <summary>
        /// The *_PARAM keys are read by Parse, and the subset used in ToJson is written back under
        /// the same names, so renaming one changes both directions.
        /// </summary>
        public const string DOMAIN_PARAM = "domain";
        public const string DLAP_UID_PARAM = "dlap_uid";
        public const string DISPLAY_FIT_PARAM = "display_fit";
        public const string GSTORY_TYPE_PARAM = "gstory_type_id";
        public const string SCENARIO_PARAM = "scenario_id";
        public const string CHOICE_PARAM = "choice_answer";
        public const string NEXT_SCENARIO_PARAM = "next_scenario_id";
        public const string FOLLOWING_NEXT_SCENARIO_PARAM = "following_next_scenario_id";
        public const string NEXT_SEASON_PARAM = "next_season_id";
        public const string NEXT_GENRE_PARAM = "next_genre_id";
        public const string NEXT_GSTORY_TYPE_PARAM = "next_gstory_type_id";
        public const string NEXT_FREE_PLAY_PARAM = "next_free_play_flag";
        public const string CLEAR_PARAM = "clear_flag";
        public const string FREE_PLAY_END_PARAM = "free_play_end_flag";
        public const string SCENARIO_PLAY_END_PARAM = "scenario_play_end_flag";
        public const string RETURN_VIEW_PARAM = "return_view_name";
        public const string ONE_END_CLEAR_PARAM = "one_end_clear_flag";
        public const string BANNER_RELEASE_PARAM = "banner_release_flag";
        public const string MOVIE_FILE_PARAM = "movie_file_name";
        public const string ALBUM_IMAGE_RELEASE_PARAM = "album_image_release_flag";
        public const string FIRST_NAME_PARAM = "first_name";
        public const string LAST_NAME_PARAM = "last_name";
        public const string ENABLE_BGM_PARAM = "bgm_flag";
        public const string SCORE_PARAM = "score";
        public const string BRANCH_PARAM = "branch_score";
        public const string ERROR_PARAM = "error_code";
        public const string ERROR_REPORT_PARAM = "stack_traces";

        /// <summary>
        /// Used by ToString and GetAudioFiles to join parts with the platform newline.
        /// </summary>
        public readonly string LINE_BREAK = Environment.NewLine;


        // Candidates for parameters

        public int Width;
        /// <summary>
        /// Width and Height are neither read by Parse nor merged, so they keep whatever callers
        /// assign directly.
        /// </summary>
        public int Height;
        public string TempDir;
        public string BaseUrl;
        public string DlapUid;
        /// <summary>
        /// Starts as NONE, the enum's zero value, which Merge treats as unset.
        /// </summary>
        public DisplayFitCode DisplayFit;
        public string GstoryTypeId;
        public string ScenarioId;
        public string GotoScenarioId;
        public string NextScenarioId;
        public string NextSeasonId;
        public string NextGenreId;
        public string NextGstoryTypeId;
        /// <summary>
        /// Tribool fields start as NONE because it is the enum's zero value; FALSE is -1, so a flag
        /// reset by ClearScenario still counts as set for Merge and ToJson.
        /// </summary>
        public Tribool IsNextFreePlay;
        public Tribool IsClear;
        public Tribool IsFreePlayEnd;
        public Tribool IsPlayEnd;
        public string ReturnViewId;
        public Tribool IsOneEndClear;
        public Tribool IsBannerRelease;
        public Tribool IsAlbumImageRelease;
        public string MovieFile;
        public string Error;
        public string VersionInfo;
        public string UserFirstName;
        public string UserLastName;
        public Tribool EnableBgm;
        /// <summary>
        /// A new instance has Score 0, which Merge treats as a set score; Parse replaces it with
        /// int.MinValue when the key is missing.
        /// </summary>
        public int Score;
        public int BranchScore;

        /// <summary>
        /// Shallow copy; every instance field is a string, enum or int, so the copy can be changed
        /// without touching the original. The static _PackageName belongs to neither.
        /// </summary>
        public VConfig Clone()
        {
            return (VConfig)MemberwiseClone();
        }

        /// <summary>
        /// The package part prints empty until IsDebug has run once and filled the static cache,
        /// because concatenating null gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return
                "base_url=" + BaseUrl +
                ", width=" + Width + ", height=" + Height +
                ", fit=" + DisplayFit +
                LINE_BREAK +
                "\tdlap=" + DlapUid +
                ", type=" + GstoryTypeId +
                ", scenario=" + ScenarioId +
                ", next_type=" + NextGstoryTypeId +
                ", next_scenario=" + NextScenarioId +
                LINE_BREAK +
                "\tclear=" + IsClear +
                ", free_play_end=" + IsFreePlayEnd +
                ", play_end=" + IsPlayEnd +
                ", bgm=" + EnableBgm +
                ", score=" + Score + "/" + BranchScore +
                LINE_BREAK +
                "\ttemp_dir=" + TempDir +
                ", return_view=" + ReturnViewId +
                ", package=" + _PackageName;
        }

        /// <summary>
        /// Lists .mp3 files directly in TempDir, not in subfolders, one path per line.
        /// Directory.GetFiles throws when TempDir is null or the folder does not exist.
        /// </summary>
        public string GetAudioFiles()
        {
            string[] files = Directory.GetFiles(TempDir, "*.mp3");
            return "audio_files=" + string.Join(LINE_BREAK, files);
        }

        /// <summary>
        /// WebView用のパラメータのみ最初の状態にリセットする。
        /// </summary>
        public void ClearScenario()
        {
            // Leaves TempDir, BaseUrl, DlapUid, DisplayFit, names, EnableBgm, scores and size
            // untouched. Flags go to FALSE rather than NONE, so a following ToJson writes "0" for
            // each of them, and Error "0" is written too.
            GstoryTypeId = null;
            ScenarioId = null;
            ReturnViewId = null;
            Error = "0";
            NextGstoryTypeId = null;
            NextScenarioId = null;
            NextSeasonId = null;
            NextGenreId = null;
            GotoScenarioId = null;
            IsNextFreePlay = Tribool.FALSE;
            IsClear = Tribool.FALSE;
            IsFreePlayEnd = Tribool.FALSE;
            IsPlayEnd = Tribool.FALSE;
            IsOneEndClear = Tribool.FALSE;
            IsBannerRelease = Tribool.FALSE;
            IsAlbumImageRelease = Tribool.FALSE;
            MovieFile = null;
        }

        /// <summary>
        /// JSON文字列に変換する
        /// </summary>
        public string ToJson()
        {

            // Only scenario and result keys are written; temp dir, domain, display fit, user
            // names, BGM and scores are read by Parse but never serialized. Empty strings and NONE
            // flags are left out rather than written as empty values.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            AssignToDictionary(dic, DLAP_UID_PARAM, DlapUid);
            AssignToDictionary(dic, GSTORY_TYPE_PARAM, GstoryTypeId);
            AssignToDictionary(dic, SCENARIO_PARAM, ScenarioId);
            AssignToDictionary(dic, NEXT_SCENARIO_PARAM, NextScenarioId);
            AssignToDictionary(dic, NEXT_SEASON_PARAM, NextSeasonId);
            AssignToDictionary(dic, NEXT_GENRE_PARAM, NextGenreId);
            AssignToDictionary(dic, NEXT_GSTORY_TYPE_PARAM, NextGstoryTypeId);
            AssignToDictionary(dic, NEXT_FREE_PLAY_PARAM, IsNextFreePlay);
            AssignToDictionary(dic, CLEAR_PARAM, IsClear);
            AssignToDictionary(dic, FREE_PLAY_END_PARAM, IsFreePlayEnd);
            AssignToDictionary(dic, SCENARIO_PLAY_END_PARAM, IsPlayEnd);
            AssignToDictionary(dic, RETURN_VIEW_PARAM, ReturnViewId);
            AssignToDictionary(dic, ONE_END_CLEAR_PARAM, IsOneEndClear);
            AssignToDictionary(dic, BANNER_RELEASE_PARAM, IsBannerRelease);
            AssignToDictionary(dic, MOVIE_FILE_PARAM, MovieFile);
            AssignToDictionary(dic, ALBUM_IMAGE_RELEASE_PARAM, IsAlbumImageRelease);
            AssignToDictionary(dic, ERROR_PARAM, Error);

            return MiniJson.Serialize(dic);
        }

        /// <summary>
        /// JSONとしてパース
        /// </summary>
        public void Parse(string jsonstr)
        {
            // Anything the deserializer returns that is not a Dictionary<string, object> becomes
            // null through as, and Parse(dic) then changes nothing.
            Parse(MiniJson.Deserialize(jsonstr) as Dictionary<string, object>);
        }

        public static VConfig Factory(string jsonstr)
        {
            VConfig c = new VConfig();
            c.Parse(jsonstr);
            return c;
        }

        /// <summary>
        /// Dictionaryとしてパース
        /// </summary>
        public void Parse(Dictionary<string, object> dic)
        {
            if (dic == null)
                return;

            // Strings are overwritten only by present, non-empty values, and flags only by values
            // that parse as integers, so a partial dictionary updates only the fields it names;
            // the two scores are the exception.
            AssignFromDictionary(dic, TEMP_DIR, ref TempDir);
            AssignFromDictionary(dic, DOMAIN_PARAM, ref BaseUrl);
            AssignFromDictionary(dic, DLAP_UID_PARAM, ref DlapUid);
            AssignFromDictionary(dic, GSTORY_TYPE_PARAM, ref GstoryTypeId);
            AssignFromDictionary(dic, SCENARIO_PARAM, ref ScenarioId);
            string fit = null;
            // Compared with lower-cased enum names, so "width_height" selects WIDTH_HEIGHT, while
            // "WIDTH" or an unknown word leaves DisplayFit unchanged.
            AssignFromDictionary(dic, DISPLAY_FIT_PARAM, ref fit);
            if (!string.IsNullOrEmpty(fit))
            {
                foreach (DisplayFitCode code in Enum.GetValues(typeof(DisplayFitCode)))
                {
                    if (fit == code.ToString().ToLower())
                        DisplayFit = code;
                }
            }
            AssignFromDictionary(dic, NEXT_SCENARIO_PARAM, ref NextScenarioId);
            AssignFromDictionary(dic, NEXT_SEASON_PARAM, ref NextSeasonId);
            AssignFromDictionary(dic, NEXT_GENRE_PARAM, ref NextGenreId);
            AssignFromDictionary(dic, NEXT_GSTORY_TYPE_PARAM, ref NextGstoryTypeId);
            AssignFromDictionary(dic, NEXT_FREE_PLAY_PARAM, ref IsNextFreePlay);
            AssignFromDictionary(dic, CLEAR_PARAM, ref IsClear);
            AssignFromDictionary(dic, FREE_PLAY_END_PARAM, ref IsFreePlayEnd);
            AssignFromDictionary(dic, SCENARIO_PLAY_END_PARAM, ref IsPlayEnd);
            AssignFromDictionary(dic, RETURN_VIEW_PARAM, ref ReturnViewId);
            AssignFromDictionary(dic, ONE_END_CLEAR_PARAM, ref IsOneEndClear);
            AssignFromDictionary(dic, BANNER_RELEASE_PARAM, ref IsBannerRelease);
            AssignFromDictionary(dic, MOVIE_FILE_PARAM, ref MovieFile);
            AssignFromDictionary(dic, ALBUM_IMAGE_RELEASE_PARAM, ref IsAlbumImageRelease);
            AssignFromDictionary(dic, FIRST_NAME_PARAM, ref UserFirstName);
            AssignFromDictionary(dic, LAST_NAME_PARAM, ref UserLastName);
            AssignFromDictionary(dic, ENABLE_BGM_PARAM, ref EnableBgm);
            // Both scores are always reset before parsing. With no score key, Score becomes
            // int.MinValue and BranchScore 9, which is how Merge recognises an absent score. A
            // present but non-numeric value gives 0, because int.TryParse writes 0 on failure.
            AssignFromDictionary(dic, SCORE_PARAM, ref Score, int.MinValue);
            AssignFromDictionary(dic, BRANCH_PARAM, ref BranchScore, 9);
        }

       
        public static VConfig Factory(Dictionary<string, object> dic)
        {
            VConfig c = new VConfig();
            c.Parse(dic);
            return c;
        }

        /// <summary>
        /// Values from c win only when set: non-empty strings, Tribool or DisplayFit other than
        /// NONE, and scores of 0 or more. Width, Height, GotoScenarioId, Error and VersionInfo are
        /// never merged.
        /// </summary>
        public void Merge(VConfig c)
        {
            if (c == null)
                return;

            // Strings cannot be cleared through Merge, since null or empty values in c are
            // skipped, while a Tribool FALSE in c does override TRUE.
            if (!string.IsNullOrEmpty(c.TempDir))
                TempDir = c.TempDir;

            if (!string.IsNullOrEmpty(c.BaseUrl))
                BaseUrl = c.BaseUrl;

            if (!string.IsNullOrEmpty(c.DlapUid))
                DlapUid = c.DlapUid;

            if (!string.IsNullOrEmpty(c.GstoryTypeId))
                GstoryTypeId = c.GstoryTypeId;

            if (!string.IsNullOrEmpty(c.ScenarioId))
                ScenarioId = c.ScenarioId;

            if (c.DisplayFit != DisplayFitCode.NONE)
                DisplayFit = c.DisplayFit;

            if (!string.IsNullOrEmpty(c.NextScenarioId))
                NextScenarioId = c.NextScenarioId;

            if (!string.IsNullOrEmpty(c.NextSeasonId))
                NextSeasonId = c.NextSeasonId;

            if (!string.IsNullOrEmpty(c.NextGenreId))
                NextGenreId = c.NextGenreId;

            if (!string.IsNullOrEmpty(c.NextGstoryTypeId))
                NextGstoryTypeId = c.NextGstoryTypeId;

            if (c.IsNextFreePlay != Tribool.NONE)
                IsNextFreePlay = c.IsNextFreePlay;

            if (c.IsClear != Tribool.NONE)
                IsClear = c.IsClear;

            if (c.IsFreePlayEnd != Tribool.NONE)
                IsFreePlayEnd = c.IsFreePlayEnd;

            if (c.IsPlayEnd != Tribool.NONE)
                IsPlayEnd = c.IsPlayEnd;

            if (!string.IsNullOrEmpty(c.ReturnViewId))
                ReturnViewId = c.ReturnViewId;

            if (c.IsOneEndClear != Tribool.NONE)
                IsOneEndClear = c.IsOneEndClear;

            if (c.IsBannerRelease != Tribool.NONE)
                IsBannerRelease = c.IsBannerRelease;

            if (!string.IsNullOrEmpty(c.MovieFile))
                MovieFile = c.MovieFile;

            if (c.IsAlbumImageRelease != Tribool.NONE)
                IsAlbumImageRelease = c.IsAlbumImageRelease;

            if (!string.IsNullOrEmpty(c.UserFirstName))
                UserFirstName = c.UserFirstName;

            if (!string.IsNullOrEmpty(c.UserLastName))
                UserLastName = c.UserLastName;

            if (c.EnableBgm != Tribool.NONE)
                EnableBgm = c.EnableBgm;

            // Copied only when c has a score: Parse gives int.MinValue (and a branch score of 9)
            // when the score keys are absent, which must not overwrite earlier scores.
            if (c.Score >= 0)
            {
                Score = c.Score;
                // BranchScore travels with Score even when c only had the default 9. A new,
                // unparsed VConfig has Score 0, so merging it sets both scores to 0.
                BranchScore = c.BranchScore;
            }
        }

        /// <summary>
        /// Omits null and empty strings so ToJson has no empty entries. Dictionary.Add throws on a
        /// key already present, so each key may be assigned only once per dictionary.
        /// </summary>
        private void AssignToDictionary(Dictionary<string, object> d,
            string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            d.Add(key, value);
        }

        private void AssignToDictionary(Dictionary<string, object> d,
            string key, Tribool value)
        {
            if (value == Tribool.NONE)
                return;

            // Written as the strings "1" and "0", the same forms the Tribool reader accepts.
            d.Add(key, value == Tribool.TRUE ? "1" : "0");
        }

        private void AssignToDictionary(Dictionary<string, object> d,
            string key, int value)
        {
            if (value < 0) // 0 以上の数値だけ（値はいづれにせよ常に0以上）
                return;

            d.Add(key, value);
        }

        /// <summary>
        /// Any value type is accepted through ToString; an empty result leaves the field as it was.
        /// </summary>
        private void AssignFromDictionary(Dictionary<string, object> d,
            string key, ref string value)
        {
            if (!d.ContainsKey(key) || d[key] == null)
                return;

            string str = d[key].ToString();
            if (str.Length > 0)
                value = str;
        }

        // n/a を NONE と解釈して扱わないように
        private void AssignFromDictionary(Dictionary<string, object> d,
            string key, ref Tribool value)
        {
            // "1" gives TRUE, "0" gives FALSE, any other integer such as "2" gives NONE, and
            // non-numeric text leaves the field unchanged.
            if (!d.ContainsKey(key) || d[key] == null)
                return;

            string str = d[key].ToString();
            int iv;
            if (int.TryParse(str, out iv))
            {
                switch (iv)
                {
                    case 0:
                        value = Tribool.FALSE;
                        break;
                    case 1:
                        value = Tribool.TRUE;
                        break;
                    default:
                        value = Tribool.NONE;
                        break;
                }
            }
        }

        private void AssignFromDictionary(Dictionary<string, object> d,
            string key, ref int value, int defaultValue)
        {
            // Assigning defaultValue first means the field never keeps its old value:
            // {"score":"12"} gives 12, {} gives the default, and {"score":"x"} gives 0.
            value = defaultValue;
            if (!d.ContainsKey(key) || d[key] == null || string.IsNullOrEmpty(d[key].ToString()))
                return;

            string str = d[key].ToString();
            int.TryParse(str, out value);
        }


    	/// <summary>
    	/// 文字列パラメータのチェック
    	/// </summary>
        public bool IsParametersValid()
        {
            // The current scenario needs both the type id and the scenario id to be non-empty.
            return !string.IsNullOrEmpty(GstoryTypeId) &&
                !string.IsNullOrEmpty(ScenarioId);
        }

        public bool IsNextParametersValid()
        {
            // A clear or play-end result needs no next ids, so it passes even when they are empty;
            // otherwise both next ids are required.
            if (IsGoingToFinish())
                return true;

            return !string.IsNullOrEmpty(NextGstoryTypeId) && !string.IsNullOrEmpty(NextScenarioId);
        }

        public bool IsGoingToFinish()
        {
            return IsClear == Tribool.TRUE || IsPlayEnd == Tribool.TRUE;
        }

        private bool IsDebugUrl()
        {
            if (BaseUrl == null)
                return false;

            // Plain substring search anywhere in BaseUrl, so any URL containing either host string
            // followed by its slash counts.
            return BaseUrl.IndexOf("test-server.example/") != -1 ||
                BaseUrl.IndexOf("preview-host.example/") != -1;
        }

        /// <summary>
        /// Asks the current Android activity for its package name on first use and caches it in the
        /// static field. If the call throws, a fixed fallback name is cached instead; it lacks the
        /// test substring, so the check gives false and no further lookups are made.
        /// </summary>
        private bool IsDebugPackageName()
        {	
    		try
            {
                if (_PackageName == null)
                {
                    AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                    _PackageName = activity.Call<string>("getPackageName");
                }
    		}
            catch (Exception)
            {
    			_PackageName = "com.example.storyapp";
    		}

    		// A null name leaves the cache empty, so the lookup runs again on the next call.
    		if (_PackageName == null)
                return false;

            return  _PackageName.IndexOf("com.example.storytest") != -1;
    	}

        public bool IsDebug()
        {
            // The URL check runs first, and the package lookup is skipped when it already
            // succeeds.
            return IsDebugUrl() || IsDebugPackageName();
        }

        /// <summary>
        /// Static, so the cached name is shared by all instances and by ToString.
        /// </summary>
        private static string _PackageName = null;

        public enum DisplayFitCode { NONE, WIDTH, HEIGHT, WIDTH_HEIGHT }

        /// <summary>
        /// NONE is 0, so fresh fields default to it; FALSE is -1 rather than 0.
        /// </summary>
        public enum Tribool { NONE = 0, TRUE = 1, FALSE = -1 }
    }
}

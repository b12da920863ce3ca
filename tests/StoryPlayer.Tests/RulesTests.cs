/*
 * Checks the rules underneath the jobs, one unit at a time. The player's page, selector and
 * history rules and the story parser are fed XML built in memory by Story, so they need no server.
 * Config, JSON, error and binary XML types are used on their own. Where a check needs the scene,
 * the server or the storage paths, it builds a Stage and disposes of it before building another,
 * since Stage resets the engine's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Util;
using Vapl;
using Vapl4b;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RulesTests
{
	/// <summary>
	/// Wraps pages in the same story XML, with the same resource images, that Stage writes for the
	/// server.
	/// </summary>
	static VStory4 Story(string pages)
	{
		return VStory4.Load(Encoding.UTF8.GetBytes(Stage.StoryXml(pages)));
	}

	[Fact]
	public void PlayerStopsAtSelectorsGoesBackOverThemAndKeepsTheHistory()
	{
		var player = new Player();
		player.SetConfig(VConfig.Factory("{\"first_name\": \"Hana\", \"last_name\": \"Sato\"}"));
		player.Load(Story("<page><image slot=\"0\" name=\"bg_a\"/><text>A {first_name} {last_name}</text></page>" +
			"<page><image slot=\"0\" name=\"bg_a\"/><text>B</text></page><selector><choice>x</choice><choice>y</choice></selector>" +
			"<page><image slot=\"1\" name=\"chara\"/><text>C</text></page>"));

		Assert.Equal("A Hana Sato", player.CurrentText.Text);
		// NeedToClean is true on the first page and on the page after the selector, and false on
		// the second page.
		Assert.True(player.NeedToClean);
		// Back on the first page fails and stays where it is.
		Assert.False(player.Back());
		player.Next();
		Assert.False(player.NeedToClean);
		// This Next opens the selector. The following one is ignored there, because only a choice
		// moves on, and the selector has no text or images.
		player.Next();
		player.Next();
		Assert.Equal(new[] { "x", "y" }, player.CurrentSelector.Units.Select(u => ((ArticleChoice)u).Text));
		Assert.Null(player.CurrentText);
		Assert.Empty(player.CurrentImages);

		// Choosing index 1 records it and opens C. Slot 0 is null because C sets only slot 1.
		player.SelectChoice(1);
		Assert.Equal(1, player.Choiced);
		Assert.Equal("C", player.CurrentText.Text);
		Assert.Null(player.CurrentImages[0]);
		Assert.True(player.NeedToClean);
		// Back passes over the selector: from C it lands on B, then A, then fails.
		Assert.True(player.Back());
		Assert.Equal("B", player.CurrentText.Text);
		Assert.True(player.Back());
		Assert.False(player.Back());
		// The history holds each text page once, in reading order, even after going back.
		Assert.Equal(new[] { "A Hana Sato", "B", "C" }, player.History);

		// Going forward stops at the selector again, and Next past the last page finishes the
		// story.
		player.Next();
		player.Next();
		player.SelectChoice(0);
		player.Next();
		Assert.Equal(Player.StatusType.Finished, player.Status);
		// Destroy unloads the player and drops the current page.
		player.Destroy();
		Assert.Equal(Player.StatusType.UNLOAD, player.Status);
		Assert.Null(player.CurrentText);
	}

	[Fact]
	public void BytesThatAreNotAStoryGiveNoStory()
	{
		var download = new StoryDownload();
		// Each input gives null: text that is not XML, a wrong root element, an image resource
		// with unusable data, and a page using an image that has no resource.
		Assert.Null(download.LoadCurrentStory(Encoding.UTF8.GetBytes("not xml")));
		Assert.Null(download.LoadCurrentStory(Encoding.UTF8.GetBytes("<game/>")));
		Assert.Null(download.LoadCurrentStory(Encoding.UTF8.GetBytes("<story><resources><image name=\"a\">@@</image></resources></story>")));
		Assert.Null(download.LoadCurrentStory(Encoding.UTF8.GetBytes("<story><page><image name=\"a\"/></page></story>")));

		// Only the first particles element's name is kept, but both types are collected. The
		// unknown device value reads as NONE, and a page with no bgm has a null BgmMain.
		ArticlePage page = (ArticlePage)Story("<page><particles name=\"p\" type=\"smoke\"/><particles name=\"q\" type=\"rain\"/><effect image=\"twirl\" device=\"buzz\"/></page>").Steps[0];
		Assert.Equal("p", page.Particles.Name);
		Assert.Equal(new[] { ParticleType.SMOKE, ParticleType.RAIN }, page.Particles.Units.Select(u => ((ActParticles)u).Type));
		Assert.Equal(DeviceEffectType.NONE, ((ActEffect)page.Camera.Units[0]).Device);
		Assert.Null(page.BgmMain);
	}

	[Fact]
	public void StoryComesFromTheBundleThenTheCacheAndLoadingGoesOnWithoutStorage()
	{
		using (var stage = new Stage()) {
			// The cache and data paths point below a plain file, so no folder can be made there.
			string file = Path.Combine(stage.Root, "file");
			File.WriteAllText(file, "");
			Application.temporaryCachePath = file + "/cache";
			Application.persistentDataPath = file + "/data";
			// The story exists only in the bundled resources, not on the server.
			File.WriteAllText(Path.Combine(Resources.path, "300.bytes"), Stage.StoryXml("<page><text>Bundled.</text></page>"));
			stage.Load("300");
			stage.Until(() => stage.Text.EndsWith("Bundled."));

			// Reading goes on from the bundle while the storage warning stays drawn with Finish as
			// its only button, and NotEnoughStorage is reported.
			Assert.Equal("There isn’t enough free space on your device. Please delete unnecessary data.|Bundled.", stage.Text);
			Assert.Equal(new[] { "Finish" }, GUI.Buttons.Where(b => b.Value.Length > 0).Select(b => b.Value));
			Assert.Contains("NotEnoughStorage", stage.Server.Reports.Single());
		}

		// A story already in the cache loads even though the server has no such file.
		using (var stage = new Stage()) {
			string cache = Path.Combine(stage.Root, "cache/script/1");
			Directory.CreateDirectory(cache);
			File.WriteAllText(Path.Combine(cache, "400.bytes"), Stage.StoryXml("<page><text>Cached.</text></page>"));
			stage.Load("400");
			Assert.Equal("Cached.", stage.Text);
		}
	}

	[Fact]
	public void PlayCheckErrorsRetryAndMissingNextIdsOnlyFinish()
	{
		using (var stage = new Stage()) {
			stage.Story("100", "<page><text>A.</text></page>");
			stage.Story("200", "<page><text>Next.</text></page>");
			// A nonzero error_code fails the play check even though next ids are present, and the
			// dialog offers Retry and Finish.
			stage.Write("play_check/100.json", "{\"error_code\": \"9\", \"next_gstory_type_id\": \"1\", \"next_scenario_id\": \"200\"}");
			stage.Load("100");
			stage.Tap();
			Assert.Equal(new[] { "Retry", "Finish" }, GUI.Buttons.Where(b => b.Value.Length > 0).Select(b => b.Value));
			Assert.Contains("CanNotCheckUserPlay", stage.Server.Reports.Last());

			// With error_code 0 the retried check goes on to story 200.
			stage.Write("play_check/100.json", "{\"error_code\": \"0\", \"next_gstory_type_id\": \"1\", \"next_scenario_id\": \"200\"}");
			stage.Click("Retry");
			Assert.Equal("Next.", stage.Text);
		}

		using (var stage = new Stage()) {
			stage.Story("100", "<page><text>A.</text></page>");
			// With no next ids and no play end, the story is shown as unavailable and only Finish
			// is offered.
			stage.Write("play_check/100.json", "{\"clear_flag\": \"0\"}");
			stage.Load("100");
			stage.Tap();
			Assert.Equal("This story is not currently available.", stage.Text);
			Assert.Equal(new[] { "Finish" }, GUI.Buttons.Where(b => b.Value.Length > 0).Select(b => b.Value));
		}
	}

	[Fact]
	public void TextStreamsIsCompletedByATapAndIsWholeAfterTheWait()
	{
		using (var stage = new Stage()) {
			NTextDialog text = stage.Scene.Text;
			// A StreamSpeed of 45 over two frames of 1/30 s shows 45 × 2/30 = 3 characters.
			text.StreamSpeed = 45;
			text.StreamWait = 50;
			text.Show(new ArticleText { Text = "abcdefghij" });
			EngineLoop.Run(2 / 30f);
			Assert.Equal("abc", stage.Text);
			Assert.False(text.IsFullTextShown());

			// The first ShowFullText completes the text and returns false. The second, on full
			// text, returns true.
			Assert.False(text.ShowFullText());
			Assert.True(text.ShowFullText());
			EngineLoop.Step();
			Assert.Equal("abcdefghij", stage.Text);
			Assert.False(text.IsFullTextShown());
			EngineLoop.Run(0.5f);
			Assert.True(text.IsFullTextShown());

			// Showing null hides the dialog.
			text.Show(null);
			Assert.False(text.IsShown());
		}

		var style = new GUIStyle { fontSize = 10 };
		// At font size 10 in a 100-wide rect the line breaks after dddd, and the newline already
		// in the text is kept.
		Assert.Equal("aaaa bbbb cccc dddd\neeee\nf g", VGuiLabel.AddNewLine(new Rect(0, 0, 100, 10), "aaaa bbbb cccc dddd eeee\nf g", style));
	}

	[Fact]
	public void MiniJsonReadsEveryKindAndNothingFromBadText()
	{
		var o = (Dictionary<string, object>)MiniJson.Deserialize("{\"s\": \"x\", \"i\": 3, \"d\": 1.5, \"b\": true, \"n\": null, \"l\": [1, \"a\"], \"o\": {}}");
		Assert.Equal("x", o["s"]);
		// Integers come back as long and decimals as double.
		Assert.Equal(3L, o["i"]);
		Assert.Equal(1.5, o["d"]);
		Assert.Equal(true, o["b"]);
		Assert.Null(o["n"]);
		Assert.Equal(new List<object> { 1L, "a" }, o["l"]);
		Assert.Empty((Dictionary<string, object>)o["o"]);
		// Malformed or null text gives null rather than throwing.
		Assert.Null(MiniJson.Deserialize("{oops"));
		Assert.Null(MiniJson.Deserialize(null));
		// Serialize writes no spaces, quotes strings and leaves numbers bare.
		Assert.Equal("{\"a\":\"1\",\"b\":2}", MiniJson.Serialize(new Dictionary<string, object> { { "a", "1" }, { "b", 2 } }));
	}

	[Fact]
	public void Job16_ConfigParseMergeAndToJsonKeepTheirRules()
	{
		// The values are of mixed kinds: clear_flag is the number 1, the play end flag is 5, the
		// score is not an integer, and scenario_id is empty.
		VConfig c = VConfig.Factory("{\"domain\": \"http://h/\", \"display_fit\": \"width_height\", \"clear_flag\": 1, \"scenario_play_end_flag\": \"5\", \"score\": \"3.5\", \"scenario_id\": \"\"}");
		Assert.Equal("http://h/", c.BaseUrl);
		Assert.Equal(VConfig.DisplayFitCode.WIDTH_HEIGHT, c.DisplayFit);
		// Number 1 reads as TRUE and 5 as NONE. The non-integer score becomes 0, the missing
		// branch score becomes 9, and the empty id becomes null.
		Assert.Equal(VConfig.Tribool.TRUE, c.IsClear);
		Assert.Equal(VConfig.Tribool.NONE, c.IsPlayEnd);
		Assert.Equal(0, c.Score);
		Assert.Equal(9, c.BranchScore);
		Assert.Null(c.ScenarioId);
		// Parsing into the same config leaves display_fit and clear_flag unchanged for these
		// values, while the absent score becomes int.MinValue.
		c.Parse("{\"display_fit\": \"WIDTH\", \"clear_flag\": \"n/a\"}");
		Assert.Equal(VConfig.DisplayFitCode.WIDTH_HEIGHT, c.DisplayFit);
		Assert.Equal(VConfig.Tribool.TRUE, c.IsClear);
		Assert.Equal(int.MinValue, c.Score);
		// A JSON array leaves every field as it was.
		c.Parse("[1]");
		Assert.Equal("http://h/", c.BaseUrl);

		VConfig m = VConfig.Factory("{\"dlap_uid\": \"u\", \"score\": \"5\", \"clear_flag\": \"1\"}");
		// Merge keeps u over the empty dlap_uid, takes the new type id, lets clear_flag 0 replace
		// 1, and keeps score 5 when the other has none. Merging null changes nothing.
		m.Merge(VConfig.Factory("{\"dlap_uid\": \"\", \"gstory_type_id\": \"2\", \"clear_flag\": \"0\"}"));
		m.Merge(null);
		Assert.Equal("u", m.DlapUid);
		Assert.Equal("2", m.GstoryTypeId);
		Assert.Equal(VConfig.Tribool.FALSE, m.IsClear);
		Assert.Equal(5, m.Score);

		var j = new VConfig { DlapUid = "u", ScenarioId = "", IsClear = VConfig.Tribool.TRUE, IsPlayEnd = VConfig.Tribool.FALSE, UserFirstName = "x", Score = 3 };
		// ToJson writes only the set ids and flags, with flags as "1" or "0". The empty scenario
		// id, the name and the score are left out.
		Assert.Equal("{\"dlap_uid\":\"u\",\"clear_flag\":\"1\",\"scenario_play_end_flag\":\"0\"}", j.ToJson());
		VConfig k = j.Clone();
		// ClearScenario on the clone writes the listed flags and error_code as "0", while the
		// original keeps clear_flag 1.
		k.ClearScenario();
		Assert.Equal("{\"dlap_uid\":\"u\",\"next_free_play_flag\":\"0\",\"clear_flag\":\"0\",\"free_play_end_flag\":\"0\",\"scenario_play_end_flag\":\"0\",\"one_end_clear_flag\":\"0\",\"banner_release_flag\":\"0\",\"album_image_release_flag\":\"0\",\"error_code\":\"0\"}", k.ToJson());
		Assert.Equal(VConfig.Tribool.TRUE, j.IsClear);
		Assert.Contains("dlap=u", j.ToString());
	}

	[Fact]
	public void ConfigChecksValidityFinishingDebugAndAudioFiles()
	{
		var c = new VConfig { GstoryTypeId = "1", ScenarioId = "2", BaseUrl = "http://127.0.0.1/" };
		// Type id, scenario id and base URL make the parameters valid, but next parameters and
		// finishing need IsPlayEnd TRUE.
		Assert.True(c.IsParametersValid());
		Assert.False(c.IsNextParametersValid());
		Assert.False(c.IsGoingToFinish());
		Assert.False(c.IsDebug());
		c.IsPlayEnd = VConfig.Tribool.TRUE;
		Assert.True(c.IsGoingToFinish());
		Assert.True(c.IsNextParametersValid());
		// Dropping ScenarioId makes the parameters invalid.
		c.ScenarioId = null;
		Assert.False(c.IsParametersValid());
		// A base URL that includes the debug server path counts as debug.
		c.BaseUrl = "http://127.0.0.1/test-server.example/";
		Assert.True(c.IsDebug());

		c.TempDir = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(c.TempDir, "a.mp3"), "");
		File.WriteAllText(Path.Combine(c.TempDir, "b.mp4"), "");
		// Only the mp3 file is listed after audio_files=, and the mp4 is left out.
		Assert.Equal("audio_files=" + Path.Combine(c.TempDir, "a.mp3"), c.GetAudioFiles());
	}

	[Fact]
	public void Job16_ErrorsAreCopiesWhoseHandlersRunOnce()
	{
		// A known code gives its item, and an unknown code gives an item with code -1.
		VError.Item e = VError.Get(VError.DOWNLOAD_STORY);
		Assert.Equal("CanNotDownloadStory", e.ForSystem);
		Assert.Equal(-1, VError.Get(1).Code);

		int retries = 0;
		int finishes = 0;
		// Handlers attach to this copy only, so a fresh Get for the same code has no retry
		// enabled.
		e.OnRetry += x => retries++;
		e.OnFinish += x => finishes++;
		Assert.True(e.IsEnableRetry());
		Assert.False(VError.Get(VError.DOWNLOAD_STORY).IsEnableRetry());
		// Each handler runs on its first invoke only and is then dropped, so both end up disabled.
		e.InvokeRetry();
		e.InvokeRetry();
		e.InvokeFinish();
		e.InvokeFinish();
		Assert.Equal(1, retries);
		Assert.Equal(1, finishes);
		Assert.False(e.IsEnableRetry());
		Assert.False(e.IsEnableFinish());

		// ' = ' becomes ':', commas and semicolons become '&', and spaces are dropped.
		Assert.Equal("a:b&c&d", VError.SafeConvert("a = b, c;d"));
	}

	[Fact]
	public void Job15_BinaryXmlRoundTripsWithEachTokenTable()
	{
		// The expected text after a round trip leaves out the XML declaration, the unknown nope
		// element and the empty game_name.
		const string XML = "<game><game_id>7</game_id><texts><text><text_text>Hi</text_text></text></texts></game>";
		var written = new List<byte[]>();

		// Each token version must read its own bytes back to the same XML.
		foreach (var version in new[] { TinyBinaryXml.VaplVer.VER_23, TinyBinaryXml.VaplVer.VER_30 }) {
			var doc = new TinyBinaryXml(version);
			doc.LoadXml("<?xml version=\"1.0\"?><game><nope>x</nope><game_id>7</game_id><game_name/><texts><text><text_text>Hi</text_text></text></texts></game>");
			byte[] bytes = doc.WriteBinaryXml(Encoding.UTF8).ToArray();
			written.Add(bytes);

			var back = new TinyBinaryXml(version);
			Assert.True(back.LoadBinaryXml(Encoding.UTF8, bytes));
			Assert.Equal(XML, back.OuterXml);
		}

		// The two versions write different bytes, and VER_23 reading VER_30 bytes gives different
		// XML.
		Assert.NotEqual(written[0], written[1]);
		var other = new TinyBinaryXml(TinyBinaryXml.VaplVer.VER_23);
		other.LoadBinaryXml(Encoding.UTF8, written[1]);
		Assert.NotEqual(XML, other.OuterXml);
		// A two-byte input fails, while this short sequence loads under VER_30.
		Assert.False(other.LoadBinaryXml(Encoding.UTF8, new byte[] { 3, 1 }));
		Assert.True(new TinyBinaryXml(TinyBinaryXml.VaplVer.VER_30).LoadBinaryXml(Encoding.UTF8, new byte[] { 3, 1, 0x11, 0, 0xff, 0x45, 3 }));
	}

	[Fact]
	public void Job14_LayoutSizesFromTheScreenAndFitsEachWay()
	{
		using (var stage = new Stage()) {
			GuiConfig gui = GuiConfig.Singleton();
			// Default sizes for the 1280 × 720 screen.
			Assert.Equal(new[] { 128, 64, 76, 25, 38 }, new[] { gui.ButtonWidth, gui.ButtonHeight, gui.CloseButtonSize, gui.Space, gui.Padding });

			Screen.height = 960;
			try {
				// HEIGHT fit scales the 960:640 design to the 960 height, which makes it 1440 wide
				// and centres it at x = (1280 − 1440) / 2 = −80. The camera rect gives the same
				// values as fractions of the screen.
				gui.FitDisplay(new VConfig { DisplayFit = VConfig.DisplayFitCode.HEIGHT });
				Assert.Equal(new Rect(-80, 0, 1440, 960), gui.BackgroundRect);
				Assert.Equal(new Rect(-80 / 1280f, 0, 1440 / 1280f, 1), gui.Cameras[0].rect);

				gui.FitDisplay(new VConfig { DisplayFit = VConfig.DisplayFitCode.WIDTH });
				// WIDTH fit keeps the width at 1280 and the height at 1280 × 640 / 960 ≈ 853.3,
				// centred at y ≈ 53.3.
				Assert.Equal(new Rect(0, (960 - 1280 * 640 / 960f) / 2, 1280, 1280 * 640 / 960f), gui.BackgroundRect);

				// The default fit fills the screen, and the text area and font sizes follow from
				// the 1280 × 960 size.
				gui.FitDisplay(new VConfig());
				Assert.Equal(new Rect(0, 0, 1280, 960), gui.BackgroundRect);
				Assert.Equal(new Rect(112, 720, 1056, 240), gui.TextAreaRect);
				Assert.Equal(new[] { 67, 48, 38 }, new[] { gui.BigFontSize, gui.FontSize, gui.MiniFontSize });

				// WIDTH_HEIGHT after HEIGHT fills the screen again, so one fit does not carry over
				// into the next.
				gui.FitDisplay(new VConfig { DisplayFit = VConfig.DisplayFitCode.HEIGHT });
				gui.FitDisplay(new VConfig { DisplayFit = VConfig.DisplayFitCode.WIDTH_HEIGHT });
				Assert.Equal(new Rect(0, 0, 1280, 960), gui.BackgroundRect);
			} finally {
				// Restores the height so that later stages see 720.
				Screen.height = 720;
			}
		}
	}

	[Fact]
	public void HistorySwipesOncePerPressAndShortDragsMoveNeitherWay()
	{
		using (var stage = new Stage()) {
			NHistoryDialog history = stage.Scene.History;
			// Two Previous presses from the newest entry reach a.
			history.Show(new List<string> { "a", "b", "c" });
			history.OnPrevious();
			history.OnPrevious();
			EngineLoop.Step();
			Assert.Equal("a", stage.Text);

			// Only the first drag after a press counts. A drag of 3 is too short to move, and the
			// −20 after it in the same press is ignored.
			history.OnPress(true);
			history.OnDrag(new Vector2(3, 0));
			history.OnDrag(new Vector2(-20, 0));
			EngineLoop.Step();
			Assert.Equal("a", stage.Text);

			// Two leftward swipes, each after its own press, go from a to c, and a rightward one
			// returns to b.
			history.OnPress(true);
			history.OnDrag(new Vector2(-20, 0));
			history.OnPress(true);
			history.OnDrag(new Vector2(-20, 0));
			history.OnPress(true);
			history.OnDrag(new Vector2(20, 0));
			EngineLoop.Step();
			Assert.Equal("b", stage.Text);
		}
	}
}

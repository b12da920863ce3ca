/*
 * Drives the whole player end to end, one test per job. Each test builds a Stage with its own temp
 * root and a local HTTP server, then writes story XML and JSON replies into the server's content
 * folder. It hands a config to the StoryHandler through Load, then taps, clicks and steps engine
 * frames. Results are read back from the drawn labels, image slots, audio sources, widget states,
 * started activities and console markers. WithStory supplies the shared story and its media files,
 * and Printed captures what is written to the console. Stage resets the engine and static state
 * when it is built and disposed, so each using block must end before the next stage is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Util;
using Xunit;

/// <summary>
/// One test a job of shared/JOBS.md, through the example's scene and the server stand-in.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Four steps in order. Page one fills a placeholder from the config's first_name. Page two
	/// sets two image slots, particles, two camera effects (one with vibration), both music
	/// channels and a movie, and its text is long enough to stream over several frames. Then comes
	/// a two-choice selector, and page three swaps the background and fades out. Job02 and Job03
	/// count taps against this order.
	/// </summary>
	const string PAGES =
		"<page><image slot=\"0\" name=\"bg_a\"/><bgm name=\"m1\"/><text>One for {first_name}.</text></page>" +
		"<page><image slot=\"0\" name=\"bg_a\"/><image slot=\"1\" name=\"chara\" width_scale=\"0.5\"/><particles name=\"chara\" type=\"rain\"/>" +
		"<effect image=\"flash\" device=\"vibration\"/><effect image=\"noise\"/><bgm name=\"m1\"/><bgm_sub name=\"s1\"/><movie name=\"mv\"/>" +
		"<text>Two is a longer line that streams for a few frames.</text></page>" +
		"<selector><choice>Left</choice><choice>Right</choice></selector>" +
		"<page><image slot=\"0\" name=\"bg_b\"/><effect image=\"fade_out\"/><text>Three.</text></page>";

	/// <summary>
	/// Four text-only pages with no images, audio or selector, so a test can tell which page is
	/// showing from its text alone.
	/// </summary>
	const string PLAIN = "<page><text>P1.</text></page><page><text>P2.</text></page><page><text>P3.</text></page><page><text>P4.</text></page>";

	/// <summary>
	/// Writes story 100 plus empty files for the music and movie names that PAGES refers to, so
	/// requests for them find a file. Passing pages replaces only the story body.
	/// </summary>
	static Stage WithStory(string pages = PAGES)
	{
		var stage = new Stage();
		stage.Story("100", pages);
		foreach (string file in new[] { "sound/m1.mp3", "sound/s1.mp3", "movie/mv.mp4" }) {
			stage.Write(file, "");
		}
		return stage;
	}

	/// <summary>
	/// Swaps Console.Out for a synchronized StringWriter so writes from other threads land whole.
	/// The finally restores the old writer even when an assertion inside action throws.
	/// </summary>
	static string Printed(Action action)
	{
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(output));
		try {
			action();
		} finally {
			Console.SetOut(old);
		}
		return output.ToString();
	}

	[Fact]
	public void Job01_LoadShowsTheFirstPageAndLoadUnloadsFirst()
	{
		using (var stage = WithStory()) {
			// The extra text is spliced into the config JSON right after scenario_id, which is why
			// it starts with a comma.
			stage.Load("100", ", \"first_name\": \"Hana\", \"score\": \"3\"");

			Assert.Equal("One for Hana.", stage.Text);
			Assert.Equal("bg_a", stage.Image(0));
			Assert.False(stage.Scene.Loading.NguiObject.activeSelf);
			// The love label pairs the config score 3 with a branch score of 9, the value VConfig
			// gives when the config sends none.
			Assert.Equal("3/9", stage.Scene.Love.Label.text);
			// Loading also leaves a copy of the story in the cache, under the type id 1 folder and
			// named by scenario id.
			Assert.True(File.Exists(Path.Combine(stage.Root, "cache/script/1/100.bytes")));

			// A bare Load message carrying only scenario_id replaces the story already playing.
			// Settle then waits until story 200's page is drawn.
			stage.Story("200", "<page><text>Other.</text></page>");
			EngineLoop.SendMessage("StoryHandler", "Load", "{\"scenario_id\": \"200\"}");
			stage.Settle();
			Assert.Equal("Other.", stage.Text);
		}
	}

	[Fact]
	public void Job02_TapsStreamTurnAndShowEachPagesParts()
	{
		using (var stage = WithStory()) {
			stage.Load("100");
			Assert.Equal("m1", stage.Scene.Handler.AudioPlayerMain.GetComponent<AudioSource>().clip.name);
			// An empty slot of the image table is passed over.
			GameObject slot = stage.Scene.Handler.ImageObjectTable[4];
			// Slot 4 is emptied only while page two starts, and it is put back before the tap that
			// completes the text.
			stage.Scene.Handler.ImageObjectTable[4] = null;

			string printed = Printed(() => {
				// A raw press plus a single frame lets the test see the text part-way through
				// streaming. Tap would settle and so finish it.
				stage.Scene.Game.OnPress(true);
				EngineLoop.Step();
				Assert.StartsWith("Two", stage.Text);
				Assert.NotEqual("Two is a longer line that streams for a few frames.", stage.Text);
				stage.Scene.Handler.ImageObjectTable[4] = slot;
				// With the text still streaming, this tap completes it instead of turning the
				// page.
				stage.Tap();
				Assert.Equal("Two is a longer line that streams for a few frames.", stage.Text);
			});

			// Splitting on a marker gives one more piece than there are matches, so Length - 1
			// counts them. Exactly one vibration and one movie means page two's effects fired
			// once, not once per frame.
			Assert.Equal(1, printed.Split("[vibrate]").Length - 1);
			Assert.Equal(1, printed.Split("[movie]").Length - 1);
			Assert.Equal("chara", stage.Image(1));
			// width_scale 0.5 of the 1280-wide layout gives an inset width of 640.
			Assert.Equal(640, stage.Scene.Handler.ImageObjectTable[1].GetComponent<GUITexture>().pixelInset.width);
			Assert.True(stage.Scene.Flash.NguiObject.activeSelf);
			Assert.Equal(new[] { true, false, false, false }, stage.Scene.CameraEffects.Select(e => e.enabled));
			Assert.Equal(new[] { false, false, true }, stage.Scene.Particles.Select(p => p.isPlaying));
			Assert.True(stage.Scene.Handler.AudioPlayerMain.GetComponent<AudioSource>().isPlaying);
			Assert.Equal("s1", stage.Scene.Handler.AudioPlayerSub.GetComponent<AudioSource>().clip.name);

			// The tap leaves page two for the selector. The click needs one frame to be handled
			// before page three's fade_out shows as the blind.
			stage.Tap();
			GUI.Click("Left");
			EngineLoop.Step();
			Assert.True(stage.Scene.Blind.IsActive());
			// Page three names no particles and no sub bgm, so both stop when it opens.
			Assert.Equal(new[] { false, false, false }, stage.Scene.Particles.Select(p => p.isPlaying));
			Assert.False(stage.Scene.Handler.AudioPlayerSub.GetComponent<AudioSource>().isPlaying);
		}
	}

	[Fact]
	public void Job03_AChoiceGoesOnAndReachesThePlayCheck()
	{
		using (var stage = WithStory()) {
			// The plain play check answer leads to 200, while the _1 file answers after choice
			// index 1. Picking Right therefore has to reach 201.
			stage.Write("play_check/100.json", "{\"next_gstory_type_id\": \"1\", \"next_scenario_id\": \"200\"}");
			stage.Write("play_check/100_1.json", "{\"next_gstory_type_id\": \"1\", \"next_scenario_id\": \"201\"}");
			stage.Story("200", "<page><text>Left branch.</text></page>");
			stage.Story("201", "<page><text>Right branch.</text></page>");
			stage.Load("100");
			// Two taps pass pages one and two and open the selector.
			stage.Tap();
			stage.Tap();

			Assert.Equal(new[] { "Left", "Right" }, stage.Scene.Choices());
			stage.Click("Right");
			Assert.Equal("Three.", stage.Text);
			Assert.False(stage.Scene.Selector.NguiObject.activeSelf);

			// Tapping past the last page runs the play check and loads the story it names.
			stage.Tap();
			Assert.Equal("Right branch.", stage.Text);
		}
	}

	[Fact]
	public void Job04_AutoForwardWaitsCyclesAndATapReturnsToManual()
	{
		using (var stage = WithStory(PLAIN)) {
			stage.Load("100");
			stage.Scene.Menu.OnOption();
			stage.Scene.Option.OnManualNormal();
			// Auto chosen after ManualNormal shows the Speed2 marker.
			stage.Scene.Option.OnAuto();
			stage.Scene.Option.OnClose();
			Assert.True(stage.Scene.AutoPlay.Speed2.gameObject.activeSelf);

			// The first page waits more than 0.9 s but less than 1.1 s before it turns by itself.
			EngineLoop.Run(0.9f);
			Assert.Equal("P1.", stage.Text);
			EngineLoop.Run(0.2f);
			Assert.Equal("P2.", stage.Text);

			// Each press of the auto button steps the speed: to AutoHigh, then round to AutoLow.
			stage.Scene.AutoPlay.OnPress();
			Assert.Equal(GuiCommunicator.Speed.AutoHigh, stage.Scene.Handler.Option.CurrentSpeed);
			Assert.True(stage.Scene.AutoPlay.Speed3.gameObject.activeSelf);
			stage.Scene.AutoPlay.OnPress();
			Assert.Equal(GuiCommunicator.Speed.AutoLow, stage.Scene.Handler.Option.CurrentSpeed);

			// A tap during auto drops to ManualLow and hides the auto button. Three further
			// seconds then pass without a page turn.
			stage.Tap();
			Assert.Equal(GuiCommunicator.Speed.ManualLow, stage.Scene.Handler.Option.CurrentSpeed);
			Assert.False(stage.Scene.AutoPlay.NguiObject.activeSelf);
			string page = stage.Text;
			EngineLoop.Run(3);
			Assert.Equal(page, stage.Text);
		}
	}

	[Fact]
	public void Job05_SkipStopsAtTheSelectorAndATapReturnsToManual()
	{
		// Puts a one-choice selector before P3 so the skip has somewhere to stop.
		using (var stage = WithStory(PLAIN.Replace("<page><text>P3.", "<selector><choice>Go</choice></selector><page><text>P3."))) {
			stage.Load("100");
			stage.Scene.Menu.OnOption();
			stage.Scene.Option.OnSkip();
			stage.Scene.Option.OnClose();
			Assert.True(stage.Scene.Skip.NguiObject.activeSelf);

			// Skip runs until the selector opens. One more second shows that it stays stopped
			// there with the skip marker gone.
			stage.Until(() => stage.Scene.Selector.NguiObject.activeSelf, 1);
			EngineLoop.Run(1);
			Assert.Equal(new[] { "Go" }, stage.Scene.Choices());
			Assert.False(stage.Scene.Skip.NguiObject.activeSelf);

			// After the choice the skip carries on, and only a press on the game view ends it and
			// clears the skip option.
			GUI.Click("Go");
			EngineLoop.Step();
			Assert.True(stage.Scene.Skip.NguiObject.activeSelf);
			stage.Scene.Game.OnPress(true);
			Assert.False(stage.Scene.Skip.NguiObject.activeSelf);
			Assert.False(stage.Scene.Handler.Option.IsSkip());
		}
	}

	[Fact]
	public void Job06_AutoBackwardGoesBackToTheFirstPageThenManual()
	{
		using (var stage = WithStory(PLAIN)) {
			stage.Load("100");
			// Three taps reach P4 so that backward has three pages to go back over.
			stage.Tap();
			stage.Tap();
			stage.Tap();
			Assert.Equal("P4.", stage.Text);

			stage.Scene.Menu.OnOption();
			stage.Scene.Option.OnBack();
			stage.Scene.Option.OnClose();
			Assert.True(stage.Scene.Backward.NguiObject.activeSelf);

			var shown = new List<string>();
			// Each frame the text is recorded only if it differs from the last one recorded, until
			// auto backward switches itself off. The run has a two-second limit.
			stage.Until(() => {
				if (shown.LastOrDefault() != stage.Text) {
					shown.Add(stage.Text);
				}
				return !stage.Scene.Handler.Option.IsAutoBackward();
			}, 2);
			Assert.Equal(new[] { "P3.", "P2.", "P1." }, shown);
			Assert.False(stage.Scene.Backward.NguiObject.activeSelf);
		}
	}

	[Fact]
	public void Job07_TheMenuStopsAutoATapClosesItAndItOpensTheDialogs()
	{
		using (var stage = WithStory(PLAIN)) {
			stage.Load("100");
			// Speed is set straight to auto to check that opening the menu turns it into the
			// matching manual speed.
			stage.Scene.Handler.Option.CurrentSpeed = GuiCommunicator.Speed.AutoNormal;

			stage.Scene.Menu.Show();
			Assert.Equal(GuiCommunicator.Speed.ManualNormal, stage.Scene.Handler.Option.CurrentSpeed);
			// The tap only closes the menu, so the page does not turn.
			stage.Tap();
			Assert.False(stage.Scene.Menu.IsShown());
			Assert.Equal("P1.", stage.Text);

			// The menu is shown again before each button. The last checks show that OnFinish opens
			// its dialog and leaves the menu closed.
			stage.Scene.Menu.Show();
			stage.Scene.Menu.OnHistory();
			Assert.True(stage.Scene.History.IsShown());
			stage.Scene.Menu.Show();
			stage.Scene.Menu.OnOption();
			Assert.True(stage.Scene.Option.NguiObject.activeSelf);
			stage.Scene.Menu.Show();
			stage.Scene.Menu.OnFinish();
			Assert.True(stage.Scene.Finish.IsShown());
			Assert.False(stage.Scene.Menu.IsShown());
		}
	}

	[Fact]
	public void Job08_OptionsAreSentSavedAndReadBack()
	{
		using (var stage = WithStory()) {
			stage.Load("100");
			stage.Scene.Menu.OnOption();
			stage.Scene.Option.OnManualHigh();
			stage.Scene.Option.OnVibrate(false);
			// OnBackBoard sets the alpha of the text board's colour.
			stage.Scene.Option.OnBackBoard(0.5f);
			stage.Scene.Option.OnClose();

			Assert.Equal(GuiCommunicator.Speed.ManualHigh, stage.Scene.Handler.Option.CurrentSpeed);
			Assert.Equal(0.5f, stage.Scene.Text.Board.color.a);
			// The tap opens page two, whose effect asks for vibration. With vibration off, nothing
			// is printed.
			Assert.DoesNotContain("[vibrate]", Printed(() => stage.Tap()));

			// Reset clears the engine state, so a fresh OptionMessage must read the saved options
			// back from storage and find vibration off and alpha 0.5.
			EngineLoop.Reset();
			var read = new GuiCommunicator.OptionMessage();
			Assert.False(read.EnableVibrate);
			Assert.Equal(0.5f, read.BackBoardColor.a);
		}
	}

	[Fact]
	public void Job09_HistoryShowsTheNewestFirstAndPagesWithButtonsAndSwipes()
	{
		using (var stage = WithStory(PLAIN)) {
			stage.Load("100");
			// Two taps reach P3, so the history holds P1 to P3.
			stage.Tap();
			stage.Tap();
			stage.Scene.Menu.Show();
			stage.Scene.Menu.OnHistory();
			EngineLoop.Step();
			// Labels are joined with |. The page text stays drawn behind the history, which opens
			// on the newest entry with Next hidden.
			Assert.Equal("P3.|P3.", stage.Text);
			Assert.False(stage.Scene.History.NguiNext.activeSelf);

			// Two steps back reach the oldest entry, where Previous is hidden.
			stage.Scene.History.OnPrevious();
			stage.Scene.History.OnPrevious();
			EngineLoop.Step();
			Assert.Equal("P3.|P1.", stage.Text);
			Assert.False(stage.Scene.History.NguiPrevious.activeSelf);

			// A press, then a leftward drag of 20, moves one entry towards the newer end, from P1
			// to P2.
			stage.Scene.History.OnPress(true);
			stage.Scene.History.OnDrag(new Vector2(-20, 0));
			EngineLoop.Step();
			Assert.Equal("P3.|P2.", stage.Text);

			// Closing the history leaves only the page's own label.
			stage.Scene.History.OnClose();
			EngineLoop.Step();
			Assert.Equal("P3.", stage.Text);
		}
	}

	[Fact]
	public void Job10_TheNextStoryStartsFromThePreDownloadedCache()
	{
		using (var stage = WithStory(PLAIN)) {
			string cache = Path.Combine(stage.Root, "cache/script/1/");
			Directory.CreateDirectory(cache);
			// A stray cached story, used to check that the pre-download clears older cache
			// entries.
			File.WriteAllText(cache + "999.bytes", "old");
			// The follow answer names 200 as the story to fetch ahead.
			stage.Write("follow/100.json", "{\"following_next_scenario_id\": [\"200\"]}");
			stage.Write("play_check/100.json", "{\"next_gstory_type_id\": \"1\", \"next_scenario_id\": \"200\"}");
			stage.Story("200", "<page><text>Second story.</text></page>");
			stage.Load("100");

			// The pre-download runs in the background in real time, not in engine frames.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(cache + "200.bytes"), 15000), "200.bytes not pre-downloaded in 15 s");
			stage.Until(() => !File.Exists(cache + "999.bytes"));
			// Removing 200 from the server shows that the next story is read from the cache rather
			// than downloaded.
			File.Delete(Path.Combine(stage.Root, "content/script/1/200.bytes"));

			// Three taps pass P2 to P4. The fourth runs the play check and opens 200.
			stage.Tap();
			stage.Tap();
			stage.Tap();
			stage.Tap();
			Assert.Equal("Second story.", stage.Text);
			// Once 200 is playing, the finished story 100 leaves the cache within a second.
			stage.Until(() => !File.Exists(cache + "100.bytes"), 1);
		}
	}

	[Fact]
	public void Job11_FinishHandsTheConfigToTheHost()
	{
		using (var stage = WithStory("<page><text>Last.</text></page>")) {
			stage.Write("play_check/100.json", "{\"clear_flag\": \"1\"}");
			stage.Load("100");
			// Tapping past the only page with clear_flag 1 finishes the story. The config, with
			// the play check's clear_flag, goes to the host as an extra of the started activity.
			stage.Tap();

			Assert.Contains("put_extra_unity_data={\"dlap_uid\":\"u1\",\"gstory_type_id\":\"1\",\"scenario_id\":\"100\",\"clear_flag\":\"1\"}", AndroidJavaObject.LastStartedActivity);
			Assert.StartsWith("[startActivity] com.example.storyapp/", AndroidJavaObject.LastStartedActivity);
			EngineLoop.Run(1);
			// After the hand-off the scene draws nothing.
			Assert.Equal("", stage.Text);
		}

		// Each tuple holds the finish-dialog button, extra config text, and the return_view_name
		// expected, or null when cancelling must start nothing and play goes on. For example,
		// return_view_name extra_top turns the story button's target into extra_select.
		foreach (var finish in new[] { Tuple.Create("story", "", "story_select"), Tuple.Create("story", ", \"return_view_name\": \"extra_top\"", "extra_select"), Tuple.Create("home", "", "home"), Tuple.Create("cancel", "", (string)null) }) {
			using (var stage = WithStory(PLAIN)) {
				stage.Load("100", finish.Item2);
				stage.Scene.Menu.OnFinish();
				if (finish.Item1 == "story") { stage.Scene.Finish.OnStory(); }
				if (finish.Item1 == "home") { stage.Scene.Finish.OnHome(); }
				if (finish.Item1 == "cancel") { stage.Scene.Finish.OnCancel(); }

				if (finish.Item3 == null) {
					Assert.Null(AndroidJavaObject.LastStartedActivity);
					Assert.Equal("P1.", stage.Text);
				} else {
					Assert.Contains("\"return_view_name\":\"" + finish.Item3 + "\"", AndroidJavaObject.LastStartedActivity);
				}
			}
		}
	}

	[Fact]
	public void Job12_ErrorsShowTheDialogRetryOrFinishAndAreReported()
	{
		using (var stage = WithStory(PLAIN)) {
			// Story 300 is not on the server yet, so the download fails. The mask dialog shows the
			// English message for the invariant culture, and exactly one CanNotDownloadStory
			// report reaches the server.
			stage.Load("300");
			Assert.True(NMaskDialog.IsShown);
			Assert.Equal("Failed to read data. Trying to reconnect.", stage.Text);
			Assert.Contains("CanNotDownloadStory", stage.Server.Reports.Single());

			// Writing the story before Retry lets the retried download succeed.
			stage.Story("300", "<page><text>Found.</text></page>");
			stage.Click("Retry");
			Assert.Equal("Found.", stage.Text);
		}

		using (var stage = WithStory(PLAIN)) {
			// Under the Japanese UI culture the dialog text is Japanese, and finishing hands
			// error_code 4002 to the host.
			System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("ja-JP");
			stage.Load("300");
			Assert.Equal("通信エラーです。再度接続します。", stage.Text);
			stage.Click("終了");
			Assert.Contains("\"error_code\":\"4002\"", AndroidJavaObject.LastStartedActivity);
		}
	}

	[Fact]
	public void Job13_WithoutHostJsonTheDebugEnvironmentAndWindowLoad()
	{
		using (var stage = WithStory(PLAIN)) {
			stage.Story("110000011", "<page><text>Debug story.</text></page>");
			// An empty clip in the cache folder gives ls a file to list.
			File.WriteAllText(Path.Combine(Directory.CreateDirectory(stage.Root + "/cache").FullName, "clip.mp4"), "");
			// With no host config sent, the debug window appears only after about ten seconds: no
			// buttons at 9.5 s, and all five by 10.5 s.
			EngineLoop.Run(9.5f);
			Assert.Empty(GUI.Buttons);
			EngineLoop.Run(1);
			Assert.Equal(new[] { "load", "info", "error", "ls", "fin." }, GUI.Buttons.Select(b => b.Value));

			stage.Click("load");
			Assert.Equal("Debug story.", stage.Text);
			stage.Click("info");
			Assert.Contains("cached=", stage.Scene.Handler.NoticeObj.GetComponent<GUIText>().text);
			stage.Click("ls");
			Assert.EndsWith("clip.mp4", VLog.Singleton().Info);
			stage.Click("fin.");
			// fin. asks the application to quit.
			Assert.True(Application.isQuitRequested);
		}
	}
}

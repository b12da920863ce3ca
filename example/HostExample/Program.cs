/*
 * Runs the story code from a console. Main starts the content server on port 8080, builds the
 * scene and, unless told not to, sends the JSON to the handler's LoadJson. It then reads one
 * command per line. Touch maps each command onto a dialog method, and when it accepts the command,
 * Settle steps the engine until the scene is idle and prints Describe's output. Settle also runs
 * once before the first command, so the starting screen is printed too.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does the host's part. It starts the game-server stand-in over the example content,
/// builds the scene, hands the config JSON over as the phone's activity does, runs frames and takes
/// the user's touches from standard input, one a line; after each it prints what the screen shows.
/// </summary>
class Program
{
	const string DEFAULT_JSON = "{\"dlap_uid\": \"user1\", \"gstory_type_id\": \"1\", \"scenario_id\": \"110000011\", \"first_name\": \"Hanako\", \"score\": \"3\"}";

	/// <summary>
	/// Caps the engine time Settle waits, so a scene that stays busy is printed anyway after 10
	/// seconds instead of holding the console.
	/// </summary>
	const float MAX_SETTLE_SECONDS = 10;

	static int Main(string[] args)
	{
		// --no-host skips the LoadJson message. The first argument not starting with -- is taken
		// as the JSON, and DEFAULT_JSON is used when there is none.
		bool noHost = args.Contains("--no-host");
		string json = args.FirstOrDefault(a => !a.StartsWith("--")) ?? DEFAULT_JSON;

		var server = new StoryServer.Server(Path.Combine(AppContext.BaseDirectory, "content"), 8080);
		server.Start();

		AndroidJavaObject.HostPackageName = "com.example.storyapp";
		Scene scene = Scene.Build();
		// Steps one frame, so the newly built components get a frame before the handler receives
		// the JSON.
		EngineLoop.Step();

		if (!noHost) {
			EngineLoop.SendMessage("StoryHandler", "LoadJson", json);
		}
		Settle(scene);

		string line;
		// The loop ends at end of input, on "quit", or once the engine asks to quit; blank lines
		// are skipped without settling.
		while (!Application.isQuitRequested && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line == "quit") {
				break;
			}
			if (line.Length == 0) {
				continue;
			}
			// Echoes the command so the log pairs each command with the screen printed after it.
			Console.WriteLine("> " + line);
			// An unknown command or an unreadable argument prints the usage and skips Settle, so
			// the screen is not printed again.
			if (!Touch(scene, line)) {
				Console.WriteLine("? tap | choose N | menu | history | prev | next | close | option low|normal|high|auto|skip|back|close | option vibrate on|off | option board ALPHA | swipe DX | autoplay | finish story|home|cancel | click TEXT | wait SECONDS | quit");
				continue;
			}
			Settle(scene);
		}

		server.Stop();
		return 0;
	}

	/// <summary>
	/// Splits only at the first space, so "option vibrate on" gives the verb option and the
	/// argument "vibrate on". Returns false only for an unknown verb or an argument it cannot read.
	/// A choice number out of range prints a message but still returns true.
	/// </summary>
	static bool Touch(Scene scene, string line)
	{
		string[] words = line.Split(new[] { ' ' }, 2);
		string arg = words.Length > 1 ? words[1] : "";

		switch (words[0]) {
		case "tap":
			scene.Game.OnPress(true);
			return true;
		case "choose":
			int n;
			var choices = scene.Choices();
			// Choices are numbered from 1: with two buttons, "choose 2" clicks choices[1], and 0,
			// 3 or a non-number are refused.
			if (!int.TryParse(arg, out n) || n < 1 || n > choices.Count) {
				Console.WriteLine("no choice " + arg + " on screen");
				return true;
			}
			GUI.Click(choices[n - 1]);
			return true;
		case "menu":
			scene.Menu.Show();
			return true;
		case "history":
			scene.Menu.OnHistory();
			return true;
		case "prev":
			scene.History.OnPrevious();
			return true;
		case "next":
			scene.History.OnNext();
			return true;
		case "swipe":
			float dx;
			if (!ReadNumber(arg, out dx)) {
				return false;
			}
			scene.History.OnPress(true);
			scene.History.OnDrag(new Vector2(dx, 0));
			return true;
		case "close":
			// Closes the first of history, option or finish that is open, checked in that order,
			// and otherwise the menu.
			if (scene.History.IsShown()) {
				scene.History.OnClose();
			} else if (scene.Option.NguiObject.activeSelf) {
				scene.Option.OnClose();
			} else if (scene.Finish.IsShown()) {
				scene.Finish.OnCancel();
			} else {
				scene.Menu.OnClose();
			}
			return true;
		case "option":
			// Goes through the menu when the option dialog is closed, because Show makes the copy
			// that the On* setters change.
			if (!scene.Option.NguiObject.activeSelf) {
				scene.Menu.OnOption();
			}
			switch (arg) {
			case "low": scene.Option.OnManualLow(); return true;
			case "normal": scene.Option.OnManualNormal(); return true;
			case "high": scene.Option.OnManualHigh(); return true;
			case "auto": scene.Option.OnAuto(); return true;
			case "skip": scene.Option.OnSkip(); return true;
			case "back": scene.Option.OnBack(); return true;
			case "close": scene.Option.OnClose(); return true;
			case "vibrate on": scene.Option.OnVibrate(true); return true;
			case "vibrate off": scene.Option.OnVibrate(false); return true;
			}
			float alpha;
			// The board setting needs a number after "board ", for example "board 0.5" sets the
			// board alpha to 0.5.
			if (!arg.StartsWith("board ") || !ReadNumber(arg.Substring("board ".Length), out alpha)) {
				return false;
			}
			scene.Option.OnBackBoard(alpha);
			return true;
		case "autoplay":
			scene.AutoPlay.OnPress();
			return true;
		case "finish":
			if (!scene.Finish.IsShown()) {
				scene.Menu.OnFinish();
			}
			switch (arg) {
			case "story": scene.Finish.OnStory(); return true;
			case "home": scene.Finish.OnHome(); return true;
			case "cancel": scene.Finish.OnCancel(); return true;
			}
			// The finish dialog has already been opened at this point, but an unknown argument
			// still returns false, so the usage is printed.
			return false;
		case "click":
			GUI.Click(arg);
			return true;
		case "wait":
			float seconds;
			if (!ReadNumber(arg, out seconds)) {
				return false;
			}
			// Runs engine time directly; Settle still follows once the wait is over.
			EngineLoop.Run(seconds);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Parses with the invariant culture, so "0.5" reads the same on any locale and a decimal comma
	/// is refused.
	/// </summary>
	static bool ReadNumber(string word, out float number)
	{
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
	}

	/**
	 * Runs frames until the screen is still (nothing loading before the finish, fading or streaming by hand), at most
	 * MAX_SETTLE_SECONDS of engine time, then prints it.
	 */
	static void Settle(Scene scene)
	{
		// The limit is measured in engine time, not wall-clock time.
		float end = Time.time + MAX_SETTLE_SECONDS;

		// At least one frame always runs, even when the scene is already idle, so a touch takes
		// effect before printing.
		EngineLoop.Step();
		while (Time.time < end && !Application.isQuitRequested && scene.IsBusy()) {
			EngineLoop.Step();
		}

		Console.WriteLine(string.Format("--- {0:F1} s ---", Time.time));
		Console.WriteLine(scene.Describe());
	}
}

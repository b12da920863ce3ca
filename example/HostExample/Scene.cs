/*
 * Builds every GameObject and component that the story code looks up, and keeps references to the
 * dialogs and effects in public fields so the console driver can call their button handlers
 * directly. Describe turns the current state into a block of text, IsBusy tells Settle whether
 * frames are still changing the screen, and Choices reads the selector's buttons. Labels and
 * buttons are read from the GUI class's Labels and Buttons collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene, built in code as the engine would load it: the story handler with its audio players
/// and image slots, the layout, every dialog with its widgets, and the effects.
/// </summary>
class Scene
{
	public StoryHandler Handler;
	public NGameDialog Game;
	public NLoadingDialog Loading;
	public NTextDialog Text;
	public NSelectorDialog Selector;
	public NMenuDialog Menu;
	public NHistoryDialog History;
	public NOptionDialog Option;
	public NFinishDialog Finish;
	public NAutoPlayDialog AutoPlay;
	public NSkipDialog Skip;
	public NBackwardDialog Backward;
	public NLoveDialog Love;
	public BlindEffect Blind;
	public FlashEffect Flash;
	/// <summary>
	/// The four camera effect components, which Describe checks for enabled.
	/// </summary>
	public List<Behaviour> CameraEffects = new List<Behaviour>();
	/// <summary>
	/// The three particle systems, one per particle effect type.
	/// </summary>
	public List<ParticleSystem> Particles = new List<ParticleSystem>();

	public static Scene Build()
	{
		// Objects are created in a fixed order, and later ones take references to earlier ones:
		// the GuiConfig gets the camera, and the camera effects go onto its object.
		var scene = new Scene();

		// The handler first, so that it updates before the dialogs, as in the scene file.
		scene.Handler = Add<StoryHandler>("StoryHandler");
		scene.Handler.AudioPlayerMain = NewAudioPlayer("AudioPlayerMain");
		scene.Handler.AudioPlayerSub = NewAudioPlayer("AudioPlayerSub");
		// Five image slots. Each has a GUITexture with an ImageEffect beside it, because
		// ImageEffect and Describe both fetch the GUITexture from that same object.
		scene.Handler.ImageObjectTable = new GameObject[5];
		for (int i = 0; i < 5; i++) {
			var image = new GameObject("Image" + i);
			image.AddComponent<GUITexture>();
			image.AddComponent<ImageEffect>();
			scene.Handler.ImageObjectTable[i] = image;
		}
		scene.Handler.NoticeObj = new GameObject("Notice");
		scene.Handler.NoticeObj.AddComponent<GUIText>();

		var camera = Add<Camera>("Camera");
		var gui = Add<GuiConfig>("GuiConfig");
		gui.Cameras = new Camera[] { camera };
		// Named "splash", so Describe prints that name if a slot shows this texture.
		gui.SplashImage = new Texture2D(960, 640);
		gui.SplashImage.name = "splash";
		gui.DefaultFont = new Font();
		Add<ErrorDialog>("ErrorDialog").ErrorSkin = new GUISkin();
		Add<NMaskDialog>("NMaskDialog").NguiObject = Ngui("NMaskDialog");

		scene.Game = Add<NGameDialog>("NGameDialog");
		scene.Loading = Add<NLoadingDialog>("NLoadingDialog");
		scene.Loading.NguiObject = Ngui("NLoadingDialog");
		// Names like "NLoadingDialog/Image" are labels only; Add creates a separate root object
		// with no parent link.
		scene.Loading.Image = Add<UISprite>("NLoadingDialog/Image");
		scene.Text = Add<NTextDialog>("NTextDialog");
		scene.Text.NguiObject = Ngui("NTextDialog");
		scene.Text.Board = Add<UISprite>("NTextDialog/Board");
		scene.Selector = Add<NSelectorDialog>("NSelectorDialog");
		scene.Selector.NguiObject = Ngui("NSelectorDialog");
		scene.Menu = Add<NMenuDialog>("NMenuDialog");
		scene.Menu.NguiObject = Ngui("NMenuDialog");
		scene.Option = Add<NOptionDialog>("NOptionDialog");
		scene.Option.NguiObject = Ngui("NOptionDialog");
		scene.Finish = Add<NFinishDialog>("NFinishDialog");
		scene.Finish.NguiObject = Ngui("NFinishDialog");
		scene.Skip = Add<NSkipDialog>("NSkipDialog");
		scene.Skip.NguiObject = Ngui("NSkipDialog");
		scene.Backward = Add<NBackwardDialog>("NBackwardDialog");
		scene.Backward.NguiObject = Ngui("NBackwardDialog");
		scene.Backward.NguiBackground = Add<UISprite>("NBackwardDialog/Background");
		scene.AutoPlay = Add<NAutoPlayDialog>("NAutoPlayDialog");
		scene.AutoPlay.NguiObject = Ngui("NAutoPlayDialog");
		scene.AutoPlay.Speed1 = Add<UISprite>("NAutoPlayDialog/Speed1");
		scene.AutoPlay.Speed2 = Add<UISprite>("NAutoPlayDialog/Speed2");
		scene.AutoPlay.Speed3 = Add<UISprite>("NAutoPlayDialog/Speed3");
		scene.Love = Add<NLoveDialog>("NLoveDialog");
		scene.Love.NguiObject = Ngui("NLoveDialog");
		scene.Love.Label = Add<UILabel>("NLoveDialog/Label");

		// The history's label and arrows stand where the screen shows them.
		scene.History = Add<NHistoryDialog>("NHistoryDialog");
		scene.History.NguiObject = Ngui("NHistoryDialog");
		scene.History.FontStyle = new GUIStyle();
		scene.History.LabelComponent = Add<UILabel>("NHistoryDialog/Label");
		scene.History.LabelComponent.transform.position = new Vector3(160, 660, 0);
		scene.History.NguiPrevious = new GameObject("NHistoryDialog/Previous");
		scene.History.NguiPrevious.transform.position = new Vector3(100, 360, 0);
		scene.History.NguiNext = new GameObject("NHistoryDialog/Next");
		scene.History.NguiNext.transform.position = new Vector3(1180, 360, 0);

		scene.Blind = Add<BlindEffect>("BlindEffect");
		scene.Blind.NguiObject = Ngui("BlindEffect");
		scene.Blind.Sprite = Add<UISprite>("BlindEffect/Sprite");
		scene.Flash = Add<FlashEffect>("FlashEffect");
		scene.Flash.NguiObject = Ngui("FlashEffect");
		scene.Flash.Sprite = Add<UISprite>("FlashEffect/Sprite");
		// Each effect is added onto the camera's own object. CameraEffectInstance.Start turns each
		// one off, so they begin disabled.
		scene.CameraEffects.Add(camera.gameObject.AddComponent<NoiseEffectInstance>());
		scene.CameraEffects.Add(camera.gameObject.AddComponent<TwirlEffectInstance>());
		scene.CameraEffects.Add(camera.gameObject.AddComponent<SepiaEffectInstance>());
		scene.CameraEffects.Add(camera.gameObject.AddComponent<GrayEffectInstance>());
		scene.Particles.Add(Particle<DropEffect>("DropEffect"));
		scene.Particles.Add(Particle<SmokeEffect>("SmokeEffect"));
		scene.Particles.Add(Particle<RainEffect>("RainEffect"));
		// No field keeps this player; the story code reaches it through
		// AudioEffectPlayer.Singleton.
		var effects = new GameObject("AudioEffectPlayer");
		effects.AddComponent<AudioSource>();
		effects.AddComponent<AudioEffectPlayer>();

		return scene;
	}

	/**
	 * What the screen shows: the text and labels, the image of each slot, the dialogs and effects
	 * on, the sounds playing and the buttons.
	 */
	public string Describe()
	{
		// Prints one line per section in a fixed order: text, images, dialogs, effects, sounds and
		// buttons. The buttons line appears only when any button exists. Other sections print
		// their prefix even when empty.
		var lines = new List<string>();

		foreach (string label in GUI.Labels) {
			// Newlines inside a label become " / ", so each label stays on one output line.
			lines.Add("text: " + label.Replace("\n", " / "));
		}

		// Each slot prints as index=texture name, for example "0=bg 1=- 2=- 3=- 4=-" when only
		// slot 0 has a texture.
		lines.Add("images: " + string.Join(" ", this.Handler.ImageObjectTable.Select((image, i) => {
			Texture texture = image.GetComponent<GUITexture>().texture;
			return i + "=" + (texture != null ? texture.name : "-");
		})));

		var dialogs = new List<string>();
		AddIf(dialogs, this.Loading.NguiObject.activeSelf, "loading");
		// Prints the board's alpha with the invariant culture, for example "text(board 0.5)",
		// which shows the effect of the option board command.
		AddIf(dialogs, this.Text.IsShown(), "text(board " + this.Text.Board.color.a.ToString(CultureInfo.InvariantCulture) + ")");
		AddIf(dialogs, this.Selector.NguiObject.activeSelf, "selector");
		AddIf(dialogs, this.Menu.IsShown(), "menu");
		AddIf(dialogs, this.History.IsShown(), "history");
		AddIf(dialogs, this.Option.NguiObject.activeSelf, "option");
		AddIf(dialogs, this.Finish.IsShown(), "finish");
		AddIf(dialogs, this.AutoPlay.NguiObject.activeSelf, "auto(" + this.Handler.Option.CurrentSpeed + ")");
		AddIf(dialogs, this.Skip.NguiObject.activeSelf, "skip");
		AddIf(dialogs, this.Backward.NguiObject.activeSelf, "backward");
		// Prints the label text, for example "love(3/5)".
		AddIf(dialogs, this.Love.IsShowing(), "love(" + this.Love.Label.text + ")");
		AddIf(dialogs, NMaskDialog.IsShown, "error");
		lines.Add("dialogs: " + string.Join(" ", dialogs));

		var effects = new List<string>();
		// The blind counts as on only when the sprite is both visible and has height. A finished
		// FADE_IN leaves alpha 0 and a finished SHUTTER_OUT leaves scale y 0, and both leave the
		// object active.
		AddIf(effects, this.Blind.NguiObject.activeSelf && this.Blind.Sprite.color.a > 0 && this.Blind.Sprite.transform.localScale.y > 0, "blind");
		AddIf(effects, this.Flash.NguiObject.activeSelf, "flash");
		foreach (Behaviour effect in this.CameraEffects) {
			// The name comes from the type, so NoiseEffectInstance prints as "noise".
			AddIf(effects, effect.enabled, effect.GetType().Name.Replace("EffectInstance", "").ToLower());
		}
		foreach (ParticleSystem particles in this.Particles) {
			// The name comes from the object, so "RainEffect" prints as "rain".
			AddIf(effects, particles.isPlaying, particles.name.Replace("Effect", "").ToLower());
		}
		lines.Add("effects: " + string.Join(" ", effects));

		var sounds = new List<string>();
		foreach (AudioPlayer player in new[] { this.Handler.AudioPlayerMain, this.Handler.AudioPlayerSub }) {
			AudioSource source = player.GetComponent<AudioSource>();
			// A playing source prints as player=clip, for example "AudioPlayerMain=song"; a source
			// playing with no clip prints an empty clip name.
			AddIf(sounds, source.isPlaying, player.name + "=" + (source.clip != null ? source.clip.name : ""));
		}
		lines.Add("sounds: " + string.Join(" ", sounds));

		if (GUI.Buttons.Count > 0) {
			// Buttons with empty text are left out of this list, though they still count for the
			// check above.
			lines.Add("buttons: " + string.Join(" ", GUI.Buttons.Where(b => b.Value.Length > 0).Select(b => "[" + b.Value + "]")));
		}

		return string.Join(Environment.NewLine, lines);
	}

	/**
	 * Whether the screen is still changing: loading (before the finish), fading, or the text
	 * streaming while it is read by hand.
	 */
	public bool IsBusy()
	{
		// Manual mode means none of skip, auto forward or auto backward is set. Only in manual
		// mode does text that is not yet full, or still in its pause after that, count as busy.
		bool manual = !this.Handler.Option.IsSkip() && !this.Handler.Option.IsAutoForward() && !this.Handler.Option.IsAutoBackward();
		// Loading counts as busy only until an activity has been started or the error mask
		// appears; either one ends the wait even if the loading object stays active.
		bool loading = this.Loading.NguiObject.activeSelf && AndroidJavaObject.LastStartedActivity == null && !NMaskDialog.IsShown;
		// Any slot whose alpha is still climbing toward 1 keeps the scene busy; each of these
		// fades lasts 0.3 seconds.
		bool fading = this.Handler.ImageObjectTable.Any(image => image.GetComponent<ImageEffect>().IsActive());

		// The love display adds up to 2 seconds of busy time, and a blind adds up to 1 second.
		return loading || fading || this.Love.IsShowing() || this.Blind.IsActive() || (manual && this.Text.IsShown() && !this.Text.IsFullTextShown());
	}

	/**
	 * The texts of the choices on screen, in order.
	 */
	public List<string> Choices()
	{
		// Keeps only buttons whose key is the NSelectorDialog, in the collection's order;
		// Program's "choose N" indexes this list from 1.
		return GUI.Buttons.Where(b => b.Key is NSelectorDialog).Select(b => b.Value).ToList();
	}

	private static void AddIf(List<string> list, bool on, string name)
	{
		if (on) {
			list.Add(name);
		}
	}

	private static T Add<T>(string name) where T : Component, new()
	{
		// Each call makes a new root object carrying a single component.
		return new GameObject(name).AddComponent<T>();
	}

	private static GameObject Ngui(string name)
	{
		// A dialog's visible part is a separate object. Dialogs show and hide by activating it,
		// while their own object stays active, so their Update and OnGUI still run.
		return new GameObject(name + "/NguiObject");
	}

	private static AudioPlayer NewAudioPlayer(string name)
	{
		var gameObject = new GameObject(name);
		// The AudioSource is added first, because AudioPlayer reaches it with GetComponent.
		gameObject.AddComponent<AudioSource>();
		return gameObject.AddComponent<AudioPlayer>();
	}

	private static ParticleSystem Particle<T>(string name) where T : Component, new()
	{
		// Returns the ParticleSystem rather than the effect, because Describe reads isPlaying and
		// the name from it; the effect T finds the system on the same object.
		var gameObject = new GameObject(name);
		var particles = gameObject.AddComponent<ParticleSystem>();
		gameObject.AddComponent<T>();
		return particles;
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new scene built by the example's scene code, with the server stand-in on a free loopback port
/// over content that the test writes, and folders of its own.
/// </summary>
class Stage : IDisposable
{
	public const string PNG = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAJCAYAAAA7KqwyAAAAD0lEQVR42mNgGAWjgAoAAAJJAAFgJMPaAAAAAElFTkSuQmCC";

	public readonly Scene Scene;
	public readonly StoryServer.Server Server;
	public readonly string Root;
	public readonly string Domain;

	public Stage()
	{
		EngineLoop.Reset();
		Root = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
		Application.temporaryCachePath = Path.Combine(Root, "cache");
		Application.persistentDataPath = Path.Combine(Root, "data");
		Application.isQuitRequested = false;
		AndroidJavaObject.HostPackageName = "com.example.storyapp";
		AndroidJavaObject.LastStartedActivity = null;
		NMaskDialog.IsShown = false;
		CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Domain = "http://127.0.0.1:" + port + "/";
		Server = new StoryServer.Server(Path.Combine(Root, "content"), port);
		Server.Start();

		Resources.path = Path.Combine(Root, "resources");
		Write("../resources/Environment.txt", "{\"domain\": \"" + Domain + "\", \"debug\": {\"domain\": \"" + Domain + "test-server.example/\", \"dlap_uid\": \"debug\"}}");

		Scene = Scene.Build();
		EngineLoop.Step();
	}

	/**
	 * Writes a file of the server's folder.
	 */
	public void Write(string name, string text)
	{
		string path = Path.Combine(Root, "content", name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}

	/**
	 * Writes story 1/id with the given pages, its images bg_a, bg_b and chara blank PNGs.
	 */
	public void Story(string id, string pages)
	{
		Write("script/1/" + id + ".bytes", StoryXml(pages));
	}

	public static string StoryXml(string pages)
	{
		string images = string.Concat(new[] { "bg_a", "bg_b", "chara" }.Select(n => "<image name=\"" + n + "\">" + PNG + "</image>"));
		return "<story><resources>" + images + "</resources>" + pages + "</story>";
	}

	/**
	 * Hands the config over as the phone's activity does, and runs frames until the screen is still.
	 */
	public void Load(string id, string more = "")
	{
		EngineLoop.SendMessage("StoryHandler", "LoadJson", "{\"domain\": \"" + Domain + "\", \"dlap_uid\": \"u1\", \"gstory_type_id\": \"1\", \"scenario_id\": \"" + id + "\"" + more + "}");
		Settle();
	}

	public void Settle()
	{
		Until(() => !Scene.IsBusy());
	}

	/**
	 * Runs frames, a little real time each for the work in the background, until done.
	 */
	public void Until(Func<bool> done, float seconds = 15)
	{
		float end = Time.time + seconds;
		do {
			EngineLoop.Step();
			System.Threading.Thread.Sleep(2);
		} while (!done() && Time.time < end);
		Assert.True(done(), "not reached in " + seconds + " s: " + Scene.Describe());
	}

	public void Tap()
	{
		Scene.Game.OnPress(true);
		Settle();
	}

	public void Click(string text)
	{
		GUI.Click(text);
		EngineLoop.Step();
		Settle();
	}

	/**
	 * The text drawn in the last frame.
	 */
	public string Text
	{
		get { return string.Join("|", GUI.Labels).Replace("\n", " "); }
	}

	public string Image(int slot)
	{
		Texture texture = Scene.Handler.ImageObjectTable[slot].GetComponent<GUITexture>().texture;
		return texture != null ? texture.name : null;
	}

	public void Dispose()
	{
		Server.Stop();
		EngineLoop.Reset();
	}
}

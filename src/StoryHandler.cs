/*
 * Drives a scripted story scene from start to finish: it builds a configuration from JSON, obtains
 * a scenario, plays it one unit at a time and hands the user back to the host activity when done.
 * Start wires the download helpers, media players and dialog singletons together, and LoadJson
 * must run before anything plays, because Update, OnGUI and OnPress all do nothing while _Config
 * is null. Each frame, Update either retries TryStartStory while no story is loaded, or advances
 * the Player in skip and auto modes. Each step goes through AssignStoryUnits, which pushes the
 * Player's current images, effects, particles, text, sound and movie to the matching components.
 * Finishing a story asks the story download for the next scenario, and OnCheckedNextStory sets
 * GotoScenarioId so the loop can start that story.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Vapl;
using Vapl4b;
using Util;

/// <summary>
/// Scene component that owns the story state. Singleton finds it in the loaded scene rather than
/// creating one.
/// </summary>
public class StoryHandler : MonoBehaviour {
     /// <summary>
     /// Milliseconds the calling thread sleeps when TryStartStory cannot start a story yet; the
     /// next Update call retries.
     /// </summary>
     const int ONE_FRAME_MSEC = 66;
     /// <summary>
     /// Texture name under which Start registers the splash image, and which AssignLoadingImage
     /// asks the image slots to show.
     /// </summary>
     const string BG_LOADING_NAME = "bg_loading";
     private VLog _Log = VLog.Singleton();

     private static StoryHandler _Instance;

     private TextureManager _TextureManager = TextureManager.Singleton();

     private VConfig _Config;
     private StoryDownload _StoryDownload;
     private AudioDownload _AudioDownload;
     private MovieDownload _MovieDownload;
     private VStory4 _Story;
     private Player _Player;

     public AudioPlayer AudioPlayerMain;
     public AudioPlayer AudioPlayerSub;
     private MoviePlayer _MoviePlayer;

     public GuiCommunicator.OptionMessage Option;

     private ErrorDialog _ErrorDialog;
     private NMenuDialog _MenuDialog;
     private NLoadingDialog _LoadingDialog;
     private NSkipDialog _SkipDialog;
     private NBackwardDialog _BackwardDialog;
     private NAutoPlayDialog _AutoDialog;
     private NGameDialog _GameDialog;
     private NTextDialog _TextDialog;
     private NSelectorDialog _SelectorDialog;

     public GameObject NoticeObj;
     public GameObject[] ImageObjectTable;

     /// <summary>
     /// Search pattern for the debug window's "ls" button; it can be edited in a text field there.
     /// </summary>
     private string _Extension = "*.mp4";

     /// <summary>
     /// Lets Finish run only once per load; PrepareConfig clears it on every LoadJson.
     /// </summary>
     private bool _IsFinished = false;

     /// <summary>
     /// Caches the first StoryHandler found in the scene. If none exists, it returns null and
     /// searches again on the next call.
     /// </summary>
     public static StoryHandler Singleton() {
          if (_Instance == null) {
               _Instance = FindObjectOfType( typeof( StoryHandler ) ) as StoryHandler; 
          }
          return _Instance;
     }

     /// <summary>
     /// Reads through to the Player created in Start, so it cannot be used before Start has run.
     /// </summary>
     public List< string > PlayerHistory { 
          get {
               return _Player.History;
          }
     }

     //===========================================================
     // 画面全体
     //===========================================================

	// Use this for initialization
	void Start () {

          // The fresh OptionMessage is read by AssignTextStream further down, so it must exist
          // first. Both audio players share one AudioDownload, and the splash texture is
          // registered before AssignLoadingImage so that the loading background has a texture to
          // show.
          Option = new GuiCommunicator.OptionMessage();

          // GUI
          _StoryDownload  = new StoryDownload();
          _StoryDownload.OnDownloadedCurrentStory += OnDownloadedCurrentStory;
          _StoryDownload.OnCheckedNextStory += OnCheckedNextStory;
          _StoryDownload.OnError += OnError;
          _AudioDownload = new AudioDownload();
          AudioPlayerMain.Download = _AudioDownload;
          AudioPlayerSub.Download = _AudioDownload;
          _MovieDownload = new MovieDownload();
          _MoviePlayer = new MoviePlayer();
          _MoviePlayer.Download = _MovieDownload;
          _Player  = new Player();

          _TextureManager.StaticRegister( GuiConfig.Singleton().SplashImage, BG_LOADING_NAME );
          AssignLoadingImage();

          _MenuDialog = NMenuDialog.Singleton();
          _SkipDialog = NSkipDialog.Singleton();
          _BackwardDialog = NBackwardDialog.Singleton();
          _AutoDialog = NAutoPlayDialog.Singleton();
          _LoadingDialog = NLoadingDialog.Singleton();
          _GameDialog = NGameDialog.Singleton();
          _GameDialog.OnPressDialog += OnPress;

          _ErrorDialog = ErrorDialog.Singleton();
          _TextDialog = NTextDialog.Singleton();
          AssignTextStream();

          _SelectorDialog = NSelectorDialog.Singleton();

          // ユニットテストではない
          StartCoroutine( SlowLoad() );
	}

     /// <summary>
     /// Fallback used when nothing calls LoadJson within ten seconds: it loads with no JSON and
     /// assigns the debug environment. If a config already exists, it does nothing.
     /// </summary>
     private IEnumerator SlowLoad() {
          yield return new WaitForSeconds(10);
          if( _Config == null ) {
               LoadJson( null );
               VEnvironement.Singleton().AssignForDebug( _Config );
          }
          yield return 0;
     }

     /// <summary>
     /// The order matters: PrepareConfig must create or refresh _Config before every SetConfig call
     /// receives it, and PrepareGui needs the screen size stored there. Any exception is only
     /// logged, so a failed load leaves the loading dialog showing.
     /// </summary>
     public void LoadJson( string json ) {
        try {
          _TextDialog.HideSoon();
          _LoadingDialog.Show();
          PrepareConfig( json );
          _StoryDownload.SetConfig( _Config );
          _AudioDownload.SetConfig( _Config );
          _MovieDownload.SetConfig( _Config );
          _Player.SetConfig( _Config );
          AudioPlayerMain.SetConfig( _Config );
          AudioPlayerSub.SetConfig( _Config );
          AudioEffectPlayer.Singleton().SetConfig( _Config );
          _Config.VersionInfo = GetVersionText();
          PrepareGui();
          TryStartStory();
          }
          catch (System.Exception e) {
               _Log.Error = "Load(): " + e.Message + "\n" + e.StackTrace;
          }
     }

     /// <summary>
     /// Resets the current story, dialogs and audio before loading, so a running story can be
     /// replaced by another.
     /// </summary>
     public void Load( string json ) {
          Unload();
          LoadJson( json );
     }

     /// <summary>
     /// Builds _Config only on the first call. Later calls keep it and parse the new JSON on top of
     /// it.
     /// </summary>
     void PrepareConfig( string json ) {

          _IsFinished = false;

          if( _Config == null ) {
               _Config = new VConfig();
               _Config.Width  = Screen.width;
               _Config.Height = Screen.height;
               _Config.EnableBgm = VConfig.Tribool.TRUE;
               VEnvironement.Singleton().Assign( _Config );

               // Merges the storage settings returned for the cache and persistent paths. A null
               // result raises CAN_NOT_WRITE through OnError, but loading still goes on.
               VConfig storage = _StoryDownload.CheckWritableStorage( 
                                    Application.temporaryCachePath,
                                    Application.persistentDataPath );
               if( storage != null ) {
                    _Config.Merge( storage );
               } else {
                    OnError(this, VError.Get( VError.CAN_NOT_WRITE ));
               }
          }

          // A null json, as passed by SlowLoad, keeps the current settings unchanged.
          if( json != null ) {
               _Config.Parse( json );
          }

          // TryStartStory loads whatever GotoScenarioId names, so copying ScenarioId here targets
          // the scenario just configured.
          _Config.GotoScenarioId = _Config.ScenarioId;
     }

     void PrepareGui() {
          GuiConfig gui = GuiConfig.Singleton();
          gui.FitDisplay( _Config );
          _TextDialog.TextAreaOrigin = gui.TextAreaRect;
     }

     /// <summary>
     /// Builds a single full-screen image entry, with both scales at 1.0, for the loading texture.
     /// Slot 0 shows it and every other image slot gets null.
     /// </summary>
     void AssignLoadingImage() {
          ArticleImage[] images = new ArticleImage[ 1 ];
          images[ 0 ] = new ArticleImage();
          images[ 0 ].Name = BG_LOADING_NAME;
          ActFix fix = new ActFix();
          fix.WidthScale  = 1.0f;
          fix.HeightScale = 1.0f;
          images[ 0 ].UnitsAdd( fix );
          AssignStoryArticleImages( images );
     }
          
     /// <summary>
     /// Called on every Update while the Player is unloaded or finished, so it must return quickly
     /// until a story is available.
     /// </summary>
     void TryStartStory() {

          // A story that is already set means OnStartStory is running or has run, and this guard
          // keeps it from starting twice before the Player leaves UNLOAD.
          if( _Story != null ) {
               return;
          }

          // After a story starts, OnStartStory clears GotoScenarioId, so the next story waits here
          // until OnCheckedNextStory sets it again.
          if( _Config.DlapUid == null ||
              _Config.GotoScenarioId == null ||
              _Config.GstoryTypeId == null ) {

               Thread.Sleep( ONE_FRAME_MSEC );
               return;
          }

          string scenarioid = _Config.GotoScenarioId;
          string type       = _Config.GstoryTypeId;

          // Sources are tried in order: a bundled resource named by the scenario id, then
          // LoadCurrentStory by type and id, then a download. The resource is released once it has
          // been parsed.
          TextAsset asset = Resources.Load( scenarioid ) as TextAsset;
          if( asset != null ) {
               _Story = _StoryDownload.LoadCurrentStory( asset.bytes );
               Resources.UnloadAsset( asset );
               Resources.UnloadUnusedAssets();
               _Log.Info = "load LOCAL scenario: " + scenarioid;
          }

          if( _Story == null ) {
               _Story = _StoryDownload.LoadCurrentStory( type, scenarioid );
          }

          // A download starts only when none is running and none has failed, so after an error
          // this method keeps waiting and never retries.
          if( _Story == null && 
            ! _StoryDownload.IsWorking() && 
            ! _StoryDownload.IsError() ) {

               _StoryDownload.DownloadCurrentStory( type, scenarioid );
          }

          if( _Story == null ) {
               Thread.Sleep( ONE_FRAME_MSEC );
               return;
          }

          StartCoroutine( OnStartStory() );
     }

     /// <summary>
     /// The yields spread the work over several frames: loading the Player and building textures,
     /// then pre-downloading stories, then showing the UI, then deleting caches and collecting
     /// garbage.
     /// </summary>
     IEnumerator OnStartStory() {

          string scenarioid = _Config.GotoScenarioId;
          string type       = _Config.GstoryTypeId;

          _Log.Info = "OnStartStory(): " + type + "/" + scenarioid;
          yield return 0;
          _Player.Load( _Story );
          _TextureManager.Build( _Story );
          AssignStoryUnits();
          yield return 0;
          _StoryDownload.PreDownloadStories( type, scenarioid );
          yield return 0;
          // Records the started scenario as current and clears the target, which stops
          // TryStartStory until a next scenario is set.
          _Config.ScenarioId = scenarioid;
          _Config.GotoScenarioId = null;
          _LoadingDialog.Hide();
          if( Option.IsSkip() ) {
               _SkipDialog.Show();
          }
          if( Option.IsAutoForward() ) {
               _AutoDialog.Show( Option );
          }
          yield return 0;
          _StoryDownload.DeleteCaches();
          System.GC.Collect();
          yield return 0;

          // loveはこれでいい
          NLoveDialog.Singleton().Show( _Config.Score, _Config.BranchScore );
     }

     //=================================================
     // 試験・デバッグ用のようす
     //=================================================

     void OnGUI() {
          // Does nothing until LoadJson has created _Config, and draws the debug window only when
          // the config says debug.
          if( _Config == null ) {
               return;
          }
          if( _Config.IsDebug() ) {
               ShowDebugWindow();
          }
     }

     /// <summary>
     /// The controls are laid out in 40-pixel rows; h moves down one row after each group.
     /// </summary>
     void ShowDebugWindow() {
          int h = 0;
          string type = _Config.GstoryTypeId;
          if( type == null )             { type = "1"; }
          _Config.GstoryTypeId = GUI.TextField( new Rect(  0, h, 40, 40 ), type );
          string scenarioid = _Config.ScenarioId;
          if( scenarioid == null ) { scenarioid = "110000011"; }
          _Config.ScenarioId = GUI.TextField( new Rect( 40, h, 80, 40 ), scenarioid );
          // Rebuilds the config from the typed type and scenario id as JSON and reloads, which
          // restarts the story without any other input.
          if (GUI.Button( new Rect( 120, h, 80, 80 ), "load" ) ) {
               Unload();
               LoadJson( "{\"gstory_type_id\":\"" + _Config.GstoryTypeId + "\", \"scenario_id\":\"" + _Config.ScenarioId + "\"}" );
          }
          h+=40;

          if( GUI.Button( new Rect(  0, h, 40, 40 ), "info" ) ) {
               _Log.Info = _Config.ToString();
               _Log.Info = Vapl4b.CachingApiClient.Factory().PrintStatus();
               Notice( _Log.Info );
          }
          if( GUI.Button( new Rect( 40, h, 40, 40 ), "error" ) ) {
               _Log.Error = _Config.VersionInfo + System.Environment.NewLine + _Config.Error;
               Notice( _Log.Error );
          }
          h+=40;

          _Config.TempDir = GUI.TextField( new Rect( 0, h, 80, 40 ), _Config.TempDir );
          _Extension = GUI.TextField( new Rect( 80, h, 40, 40 ), _Extension );
          // Logs the matching files in TempDir, one per line, and logs nothing when none match.
          if( GUI.Button( new Rect( 120, h, 40, 40 ), "ls" ) ) {
               string[] files = Directory.GetFiles( _Config.TempDir, _Extension );
               if( files != null && files.Length > 0 ) {
                    _Log.Info = string.Join( System.Environment.NewLine, files );
               }
          }
          // Pinned to the bottom-left corner; Quit ignores its argument.
          if( GUI.Button( new Rect( 0, Screen.height - 40, 40, 40 ), "fin." ) ) {
               Quit( null );
          }
     }

     /// <summary>
     /// Returns the text of the "Version" resource, or null when it is missing. LoadJson stores the
     /// result in VersionInfo.
     /// </summary>
     string GetVersionText() {
          TextAsset textAsset = Resources.Load( "Version" ) as TextAsset;
          if( textAsset != null ) {
               return( textAsset.text );
          }
          return( null );
     }

     //=================================================
     // ユーザーの操作とその返答
     //=================================================

     public void OnPress() {
         // Wired to the game dialog's press event. A press in skip or auto mode only switches back
         // to manual, a press with the menu open only closes it, and otherwise it tries to
         // advance. Errors are logged.
         try {
          if( _Config == null ) {
               return;
          }
          if( _Config.IsDebug() ) {
               string str = _Log.Info;
               if( 0 < str.Length ) {
                    Notice( str );
               }
          }
          if( Option.IsSkip() || Option.IsAutoForward() || Option.IsAutoBackward() ) {
               ChangeAuto2Manual();
               return;
          }
          if( _MenuDialog.IsShown() ) {
               _MenuDialog.Hide();
               return;
          }
          MoveLastUnit();
          }
          catch( System.Exception e ) {
               _Log.Error = "OnPress(): " + e.Message + "@" + e.StackTrace;
          }
     }

     /// <summary>
     /// Reapplies the text stream settings after the option changes mode, and hides every auto-mode
     /// dialog.
     /// </summary>
     void ChangeAuto2Manual() {
          Option.ChangeAuto2Manual();
          _TextDialog.ShowFullText();
          AssignTextStream();
          _SkipDialog.Hide();
          _AutoDialog.Hide();
          _BackwardDialog.Hide();
     }

     public void OnDownloadedCurrentStory( VConfig config ) {
     }

     /// <summary>
     /// Merges the result of CheckNextStory into the config. A non-empty next scenario id becomes
     /// the new target, which lets TryStartStory start it on a later Update.
     /// </summary>
     public void OnCheckedNextStory( VConfig config ) {
          _Config.Merge( config );
          if( ! string.IsNullOrEmpty( _Config.NextScenarioId ) ) {
               _Config.GstoryTypeId   = _Config.NextGstoryTypeId;
               _Config.GotoScenarioId = _Config.NextScenarioId;
          }
          _Log.Info = "OnCheckedNextStory(): config=" + _Config.ToString();
     }

     /// <summary>
     /// Each error is logged, reported to the server through Report and shown in the error dialog.
     /// </summary>
     public void OnError( object sender, VError.Item error ) {
          _Log.Error = "OnError(): " + error.ForSystem;
          Report( _Log.Error );
          _ErrorDialog.Show( error );
     }

     //=================================================
     // 一定期間毎にシナリオの進行を制御する心臓
     //=================================================

	void Update () {
         // The heart of playback. With no story playing, it either finishes or keeps trying to
         // start one. While playing, skip and auto-backward advance every frame, and auto-forward
         // waits until the full text is shown or the text dialog is hidden.
         try {
          if( _Config == null ) {
               return;
          }

          if( _Player.Status == Player.StatusType.UNLOAD ||
              _Player.Status == Player.StatusType.Finished ) {
               if( _Config.IsGoingToFinish() ) {
                    Finish();
                    return;
               }
               TryStartStory();
               return;
          }

          if( _Player.Status == Player.StatusType.Playing ) {
               if( Option.IsSkip() || Option.IsAutoBackward() ) {
                    MoveLastUnit();
               } else if( Option.IsAutoForward() ) {
                    if( _TextDialog.IsFullTextShown() || !_TextDialog.IsShown() ) {
                         MoveNextUnit();
                    }
               }
               return;
          }
          }
          catch( System.Exception e ) {
               _Log.Error = "StoryHandler.Update():" + e.Message + "@ " + e.StackTrace;
          }
	}

     /// <summary>
     /// Returns the screen to the loading state and releases the finished story. Setting _Story to
     /// null lets TryStartStory load the next scenario once OnCheckedNextStory names it.
     /// </summary>
     void OnEndStory() {
          _SkipDialog.Hide();
          _AutoDialog.Hide();
          _TextDialog.HideSoon();
          _LoadingDialog.Show();
          AssignStoryActEffect( null );
          AssignLoadingImage();
          // Must run before _Player.Destroy, because it reads _Player.Choiced.
          _StoryDownload.CheckNextStory( _Config.GstoryTypeId, _Config.ScenarioId, _Player.Choiced );
          _Player.Destroy();
          AssignStoryActParticles( null );
          _TextureManager.Clear();
          _Story = null;
     }

    /// <summary>
    /// Advances only when ShowFullText returns true or the text dialog is hidden; otherwise this
    /// call changes nothing but the text dialog.
    /// </summary>
    void MoveLastUnit() {
    try {
          if( _TextDialog.ShowFullText() || !_TextDialog.IsShown() ) {
               MoveNextUnit();
          }
          }
          catch( System.Exception e ) {
               _Log.Error = "MoveLastUnit(): " + e.Message + "@ " + e.StackTrace;
          }
    }

     /// <summary>
     /// Used for both directions: in auto-backward mode it steps the Player back, otherwise
     /// forward. Nothing moves while IsRunningEffect reports an effect in progress.
     /// </summary>
     void MoveNextUnit() {
     try{
          if( IsRunningEffect() ) {
               return;
          }

          if( Option.IsAutoBackward() ) {
               // When Back fails, the story cannot go further back, so playback switches to manual
               // and the backward dialog closes.
               if( ! _Player.Back() ) {
                    ChangeAuto2Manual();
                    _BackwardDialog.Hide();
                    return;
               }
          } else {
               _Player.Next();
          }

          // Reaching the end hands off to OnEndStory. Only the Playing status pushes new units to
          // the screen.
          if( _Player.Status == Player.StatusType.Finished ) {
               OnEndStory();
               return;
          }

          if( _Player.Status == Player.StatusType.Playing ) {
               AssignStoryUnits();
               return;
          }
          }
          catch( System.Exception e ) {
               _Log.Error = "MoveNextUnit(): " + e.Message + "@ " + e.StackTrace;
          }
     }


     //=================================================
     // 次の一手により発生する各パーツへの指示
     //=================================================

	void AssignStoryUnits() {

          // A choice point shows only the selector, with one entry per unit in the order given,
          // and skips every other assignment. The skip and auto dialogs are hidden here and shown
          // again in OnReceiveMessage once a choice is made.
          if( _Player.CurrentSelector != null ) {
               List< string > strings = new List<string>();
               foreach( Unit unit in _Player.CurrentSelector.Units ) {
                    ArticleChoice choice = unit as ArticleChoice;
                    strings.Add( choice.Text );
               }
               _SelectorDialog.Show( strings );
               if( Option.IsSkip() ) {
                    _SkipDialog.Hide();
               }
               if( Option.IsAutoForward() ) {
                    _AutoDialog.Hide();
               }
               return;
          }

          _Log.Info = _Player.CurrentPointerString;

          // The Player's clean flag empties the texture cache before the new images are assigned.
          if( _Player.NeedToClean ) {
               _TextureManager.Clear();
          }
          AssignStoryArticleImages( _Player.CurrentImages );
          AssignStoryActEffect( _Player.CurrentCamera );
          AssignStoryActParticles( _Player.ParticlesImage );
          AssignStoryArticleText( _Player.CurrentText );
          AssignStoryArticleSound( _Player.BgmMainSound, _Player.BgmSubSound );
          AssignStoryArticleMovie( _Player.CurrentMovie );
     } 

     //=================================================

     void AssignStoryArticleText( ArticleText text ) {
          _TextDialog.Show( text );
     }

     /// <summary>
     /// Each screen effect is switched either on or off on every call, so a null camera turns all
     /// of them off. Among shutter and fade, the last matching unit wins: a FADE_IN listed after a
     /// SHUTTER_OUT leaves FADE_IN.
     /// </summary>
     void AssignStoryActEffect( ArticleCamera camera ) {

          BlindEffect.TypeCode  fade_in_out = BlindEffect.TypeCode.NONE;
          bool is_flash   = false;
          bool is_noise   = false;
          bool is_twirl   = false;
          bool is_sepia   = false;
          bool is_gray    = false;
          bool is_vibrate = false;

          if( camera != null ) {
               foreach( Unit unit in camera.Units ) {
                    ActEffect e = unit as ActEffect;
                    if( e != null ) {
                         if( e.Image == ImageEffectType.SHUTTER_IN  ) { fade_in_out = BlindEffect.TypeCode.SHUTTER_IN;  }
                         if( e.Image == ImageEffectType.SHUTTER_OUT ) { fade_in_out = BlindEffect.TypeCode.SHUTTER_OUT; }
                         if( e.Image == ImageEffectType.FADE_IN     ) { fade_in_out = BlindEffect.TypeCode.FADE_IN;     }
                         if( e.Image == ImageEffectType.FADE_OUT    ) { fade_in_out = BlindEffect.TypeCode.FADE_OUT;    }
                         if( e.Image == ImageEffectType.FLASH   ) { is_flash   = true; }
                         if( e.Image == ImageEffectType.NOISE   ) { is_noise   = true; }
                         if( e.Image == ImageEffectType.TWIRL   ) { is_twirl   = true; }
                         if( e.Image == ImageEffectType.SEPIA   ) { is_sepia   = true; }
                         if( e.Image == ImageEffectType.GRAY    ) { is_gray    = true; }
                         if( e.Device == DeviceEffectType.VIBRATION ) { is_vibrate = true; }
                    }
               }
          }

          if( fade_in_out != BlindEffect.TypeCode.NONE ) {
               BlindEffect.Singleton().On( fade_in_out );
          } else {
               BlindEffect.Singleton().Off();
          }

          if( is_flash  ) { FlashEffect.Singleton().On();     } else { FlashEffect.Singleton().Off(); }
          if( is_noise  ) { NoiseEffectInstance.Singleton().On(); } else { NoiseEffectInstance.Singleton().Off(); }
          if( is_twirl  ) { TwirlEffectInstance.Singleton().On(); } else { TwirlEffectInstance.Singleton().Off(); }
          if( is_sepia  ) { SepiaEffectInstance.Singleton().On(); } else { SepiaEffectInstance.Singleton().Off(); }
          if( is_gray   ) { GrayEffectInstance.Singleton().On();  } else { GrayEffectInstance.Singleton().Off();  }

          // The phone vibrates only when the user option allows it and a unit asks for it.
          if( Option.EnableVibrate && is_vibrate ) {
               Handheld.Vibrate();
          }
     }

     /// <summary>
     /// A null image turns off drop, smoke and rain.
     /// </summary>
     void AssignStoryActParticles( ArticleImage image ) {
          DropEffect  drop  = DropEffect.Singleton();
          SmokeEffect smoke = SmokeEffect.Singleton();
          RainEffect  rain  = RainEffect.Singleton();
          if( image == null ) {
               drop.Off();
               smoke.Off();
               rain.Off();
               return;
          }
          ActParticles act_drop  = null;
          ActParticles act_smoke = null;
          ActParticles act_rain  = null;
          foreach( Unit unit in image.Units ) {
               ActParticles act = unit as ActParticles;
               if( act == null ) { continue; }
               if( act.Type == ParticleType.DROP  ) { act_drop  = act; }
               if( act.Type == ParticleType.SMOKE ) { act_smoke = act; }
               if( act.Type == ParticleType.RAIN  ) { act_rain  = act; }
          }
          // All three effects get the same texture, named by the image. An effect with no matching
          // unit receives null as its act.
          drop.On(  _TextureManager.Get( image.Name ), act_drop  );
          smoke.On( _TextureManager.Get( image.Name ), act_smoke );
          rain.On(  _TextureManager.Get( image.Name ), act_rain  );
     }

     /// <summary>
     /// Pairs image slots with images by index. With three slots and one image, slot 0 gets the
     /// image and slots 1 and 2 get null. Null slots are skipped.
     /// </summary>
     void AssignStoryArticleImages( ArticleImage[] images ) {
          for (int i=0; i<ImageObjectTable.Length; i++) {
               GameObject imageObj = ImageObjectTable[ i ];
               ArticleImage image = null;
               if (i<images.Length) {image = images[i];}
               if( imageObj == null ) { continue; }
               AssignArticleImage( imageObj, image );
          }
     }

     /// <summary>
     /// Slots without both an ImageEffect and a GUITexture component are left unchanged.
     /// </summary>
     void AssignArticleImage( GameObject target, ArticleImage image ) {
          ImageEffect effect = target.GetComponent<ImageEffect>();
          GUITexture   gui = target.GetComponent<GUITexture>();
          if( effect == null || gui == null ) {
               return;
          }

          effect.Setup( image );
     }

     void AssignStoryArticleSound( ArticleSound main, ArticleSound sub ) {
          AudioPlayerMain.Play( main );
          AudioPlayerSub.Play( sub );
     }

     void AssignStoryArticleMovie( ArticleMovie movie ) {
          _MoviePlayer.Play( movie );
     }

     /// <summary>
     /// Handles messages from the GUI by their type.
     /// </summary>
     public void OnReceiveMessage( MonoBehaviour o, GuiCommunicator.IMessage m ) {
          // After a choice, the next units are assigned right away and the skip or auto dialog
          // shown again, undoing what the selector step hid.
          if( m is GuiCommunicator.SelectMessage ) {
               GuiCommunicator.SelectMessage s = m as GuiCommunicator.SelectMessage;
               _Player.SelectChoice( s.SelectedIndex );
               AssignStoryUnits();
               if( Option.IsSkip() ) {
                    _SkipDialog.Show();
               }
               if( Option.IsAutoForward() ) {
                    _AutoDialog.Show( Option );
               }
          } else if( m is GuiCommunicator.OptionMessage ) {
               // Replaces the whole option set, so the text stream settings are applied again.
               Option = m as GuiCommunicator.OptionMessage;
               AssignTextStream();
               if( Option.IsSkip() ) {
                    _SkipDialog.Show();
               }
               if( Option.IsAutoForward() ) {
                    _AutoDialog.Show( Option );
               }
               if( Option.IsAutoBackward() ) {
                    _BackwardDialog.Show();
                    // MoveNextUnit takes the first step back, because Option is now auto-backward.
                    MoveNextUnit();
               }
          } else if( m is GuiCommunicator.MenuMessage ) {
               GuiCommunicator.MenuMessage menu = m as GuiCommunicator.MenuMessage;
               if( menu.IsShown ) {
                    ChangeAuto2Manual();
               }
          } else if( m is GuiCommunicator.ErrorMessage ) {
               GuiCommunicator.ErrorMessage error = m as GuiCommunicator.ErrorMessage;
               if( error.IsFinishing ) {
                    Finish();
               }
          } else if( m is GuiCommunicator.FinishMessage ) {
               GuiCommunicator.FinishMessage finish = m as GuiCommunicator.FinishMessage;
               // The destination defaults to HOME. SELECT becomes EXTRA_SELECT when ReturnViewId
               // contains "extra", and STORY_SELECT otherwise.
               GuiCommunicator.FinishDestination dest = GuiCommunicator.FinishDestination.HOME;
               if( finish.Destination == GuiCommunicator.FinishDestination.SELECT ) {
                    if( ! string.IsNullOrEmpty( _Config.ReturnViewId ) && _Config.ReturnViewId.Contains("extra") ) {
                         dest = GuiCommunicator.FinishDestination.EXTRA_SELECT;
                    } else {
                         dest = GuiCommunicator.FinishDestination.STORY_SELECT;
                    }
               } else if( finish.Destination == GuiCommunicator.FinishDestination.HOME ) {
                    dest = GuiCommunicator.FinishDestination.HOME;
               }
               // Stores the lower-case enum name, for example "story_select", before Finish
               // serializes the config.
               _Config.ReturnViewId = dest.ToString().ToLower();
               Finish();
          }
     }

     /// <summary>
     /// Unloads, then passes the config to the host activity. Later calls return at once until a
     /// new LoadJson clears the flag.
     /// </summary>
     public void Finish() {
          if( _IsFinished ) { return; }
          _IsFinished = true;
          Unload();
          GotoVapl();
     }

     public void Quit( string arg ) {
          Application.Quit();
     }

     /// <summary>
     /// Puts the player, dialogs, textures, downloads and audio back into the state they had before
     /// any story, so that LoadJson can start fresh. Options return to manual mode.
     /// </summary>
     void Unload() {
          _Story = null;
          _Player.Destroy();
          AssignStoryUnits();
          AssignLoadingImage();
          _TextureManager.Clear();
          Option.ChangeAuto2Manual();
          _TextDialog.Write( string.Empty );
          _TextDialog.StreamSpeed = Option.CurrentSpeedValue;
          _MenuDialog.Hide();
          _AutoDialog.Hide();
          _SkipDialog.Hide();
          _BackwardDialog.Hide();
          _SelectorDialog.HideSoon();
          NOptionDialog.Singleton().Hide();
          NHistoryDialog.Singleton().Hide();
          NFinishDialog.Singleton().Hide();
          _StoryDownload.ClearWork();
          AudioPlayerMain.Unload();
          AudioPlayerSub.Unload();
     }

     /// <summary>
     /// Starts an Android activity in the current package through the Unity Java bridge and passes
     /// the config JSON as an intent extra.
     /// </summary>
     void GotoVapl() {
          // The JSON is taken before ClearScenario, so the extra still carries the scenario state.
          string json = _Config.ToJson();
          _Config.ClearScenario();
          _Log.Info = "FinishActivity(): " + json;

// When the Java calls fail, for example off Android, the error is only logged and the scene stays
// as it is.
try {
          AndroidJavaClass UnityPlayer = new AndroidJavaClass(
               "com.unity3d.player.UnityPlayer"); 
          AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>(
               "currentActivity"); 

          string package = currentActivity.Call<string>("getPackageName");
          AndroidJavaObject intent = new AndroidJavaObject( "android.content.Intent" );
          intent.Call<AndroidJavaObject>( "setClassName",
               package, "com.voltage.activity.VLUnityNavigateActivity" ); 
          intent.Call<AndroidJavaObject>( "putExtra",
               "put_extra_unity_data",  json );

          currentActivity.Call("startActivity", intent); 

          // Releases the Java references made above.
          intent.Dispose();
          currentActivity.Dispose();
          UnityPlayer.Dispose();
     }
     catch (System.Exception e) {
          _Log.Error = "GotoVapl(): " + e.Message;
     }
     }

     /// <summary>
     /// Returns true while a blind effect runs, the love dialog shows, or any image slot's
     /// ImageEffect is active. MoveNextUnit uses it to hold the story still.
     /// </summary>
     bool IsRunningEffect() {
          if( BlindEffect.Singleton().IsActive() ) {
               return true;
          }
          if( NLoveDialog.Singleton().IsShowing() ) {
               return true;
          }
          bool is_moving = false;
          for (int i=0; i<ImageObjectTable.Length; i++) {
               if( ImageObjectTable[ i ] == null ) { continue; }
               ImageEffect effect = ImageObjectTable[ i ].GetComponent<ImageEffect>();
               if( effect == null ) { continue; }
               if( effect.IsActive() ) {
                    is_moving = true;
               }
          }
          return is_moving;
     }

     /// <summary>
     /// Copies the current speed, wait time and background colour from Option to the text dialog.
     /// It runs again wherever Option changes.
     /// </summary>
     void AssignTextStream() {
          _TextDialog.StreamSpeed = Option.CurrentSpeedValue;
          _TextDialog.StreamWait  = Option.CurrentWaitValue;
          _TextDialog.SetBackgroundColor( Option.BackBoardColor );
     }

     /// <summary>
     /// Always prints the text. It is shown in green on screen only when a notice object exists and
     /// the config is in debug mode.
     /// </summary>
     void Notice( string str ) {
          print( str );
          if( NoticeObj == null || !_Config.IsDebug() ) {
               return;
          }
          NoticeObj.GetComponent<GUIText>().material.color = new Color( 0, 1, 0 );
          NoticeObj.GetComponent<GUIText>().text = str;
     }

     /// <summary>
     /// Sends an error report as a GET request with the user id and a message and version pair,
     /// each passed through SafeConvert. A null VersionInfo is sent as an empty string.
     /// </summary>
     private void Report(string msg) {
          msg = "UNITY/" + VError.SafeConvert(msg);
          string version = VError.SafeConvert(_Config.VersionInfo ?? string.Empty);
          Vapl4b.ApiClient client = Vapl4b.ApiClient.Factory();
          client.Set(VConfig.DLAP_UID_PARAM, _Config.DlapUid);
          client.Set(VConfig.ERROR_REPORT_PARAM, new Dictionary<string,object>() {
               {"message", msg},
               {"version", version}
          });
          client.RequestByGet(_Config.BaseUrl + VConfig.REPORT_ERROR_CGI);
     }
}

/*
 * Defines the message objects that dialogs pass to StoryHandler.OnReceiveMessage, plus the speed
 * and destination enums they carry. OptionMessage is the only one with behaviour. It loads and
 * saves the backboard alpha and the vibrate flag through PlayerPrefs, maps the current Speed to a
 * text speed and an auto-advance wait, and switches between manual, auto, skip and backward modes.
 * The other message types each hold a single public field.
 */
using UnityEngine;

/// <summary>
/// GUIとゲーム進行間で行うメッセージのやりとりクラスを集めたもの.
/// </summary>
public partial class GuiCommunicator
{
	/**
	 * オプションメッセージクラス.
	 *
	 * オプションダイアログからやってくるメッセージ.
	 */
	public class OptionMessage : GuiCommunicator.IMessage
	{
		private const string BACK_BOARD_COLOR_KEY = "back_board_color";
		private const string ENABLE_VIBRATE_KEY = "enable_vibrate";

		/**
		 * オプションダイアログで行った指定をクローンしてそのバックボードの色情報.
		 */
		public Color BackBoardColor;

		/**
		 * オプションダイアログで行った指定をクローンしてその振動可否情報.
		 */
		public bool EnableVibrate;

		/**
		 * オプションダイアログで行った指定をクローンした文字送り速度情報.
		 */
		public GuiCommunicator.Speed CurrentSpeed;

		public OptionMessage()
		{
			// Only the alpha is stored, so the colour is always black with a saved opacity that
			// defaults to 0. Vibrate defaults to on when its key is missing. CurrentSpeed is not
			// loaded and starts as ManualLow, the enum's zero value.
			BackBoardColor = new Color (0, 0, 0, PlayerPrefs.GetFloat (BACK_BOARD_COLOR_KEY, 0));
			EnableVibrate = PlayerPrefs.GetInt (ENABLE_VIBRATE_KEY, 1) > 0;
		}

		public void Save()
		{
			// PlayerPrefs.Save writes the changed keys to disk now rather than waiting for the
			// application to quit.
			PlayerPrefs.SetFloat (BACK_BOARD_COLOR_KEY, BackBoardColor.a);
			PlayerPrefs.SetInt (ENABLE_VIBRATE_KEY, EnableVibrate ? 1 : 0);
			PlayerPrefs.Save ();
		}

		/**
		 * 文字送り速度を返す.
		 * @return {float} -- 文字送り速度
		 */
		public float CurrentSpeedValue
		{
			get {
				// Only Skip and AutoBack change this value. The three manual and three auto speeds
				// share 225, so the auto levels differ only in CurrentWaitValue.
				switch(this.CurrentSpeed)
				{
				case GuiCommunicator.Speed.Skip:
					return 100;

				case GuiCommunicator.Speed.AutoBack:
					return 100;

				default:
					return 225;
				}
			}
		}

		/**
		 * 自動進行時のウェイト値を返す.
		 * @return {float} -- ウェイト値
		 */
		public float CurrentWaitValue
		{
			get {
				// Lower means faster here: AutoHigh waits 25 against AutoLow's 200, and the manual
				// speeds fall to the default of 1.
				switch(this.CurrentSpeed)
				{
				case GuiCommunicator.Speed.AutoLow:
					return 200;

				case GuiCommunicator.Speed.AutoNormal:
					return 100;

				case GuiCommunicator.Speed.AutoHigh:
					return 25;

				case GuiCommunicator.Speed.Skip:
					return 10;

				case GuiCommunicator.Speed.AutoBack:
					return 200;

				default:
					return 1;
				}
			}
		}

		/**
		 * 現在の状態がスキップ状態かどうかを返す.
		 * @return {bool} -- スキップ状態：真，非スキップ状態：偽
		 */
		public bool IsSkip()
		{
			return this.CurrentSpeed == GuiCommunicator.Speed.Skip;
		}

		/**
		 * 現在の状態が自動順送り状態かどうかを返す.
		 * 自動順送り：真，非自動順送り：偽
		 */
		public bool IsAutoForward()
		{
			return (
				this.CurrentSpeed == GuiCommunicator.Speed.AutoLow ||
				this.CurrentSpeed == GuiCommunicator.Speed.AutoNormal ||
				this.CurrentSpeed == GuiCommunicator.Speed.AutoHigh
			);
		}

		/**
		 * 現在の状態が自動逆送り状態かどうかを返す.
		 * @return {bool} -- 自動逆送り：真，非自動逆送り：偽
		 */
		public bool IsAutoBackward()
		{
			return this.CurrentSpeed == GuiCommunicator.Speed.AutoBack;
		}

		/**
		 * 現在の状態が手動進行の場合に現在保持している速度情報を保ったまま自動進行に切り替える.
		 */
		public void ChangeManual2Auto()
		{
			// Keeps the Low, Normal or High level. Skip, AutoBack and the auto speeds are left as
			// they are.
			if (this.CurrentSpeed == GuiCommunicator.Speed.ManualLow)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoLow;
			}
			else if (this.CurrentSpeed == GuiCommunicator.Speed.ManualNormal)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoNormal;
			}
			else if (this.CurrentSpeed == GuiCommunicator.Speed.ManualHigh)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoHigh;
			}
		}

		/**
		 * 現在の状態が自動進行の場合に現在保持している速度情報を保ったまま手動進行に切り替える.
		 */
		public void ChangeAuto2Manual()
		{
			if(this.CurrentSpeed == GuiCommunicator.Speed.AutoLow)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.ManualLow;
			}
			else if(this.CurrentSpeed == GuiCommunicator.Speed.AutoNormal)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.ManualNormal;
			}
			else if(this.CurrentSpeed == GuiCommunicator.Speed.AutoHigh)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.ManualHigh;
			}

			else if(
				this.CurrentSpeed == GuiCommunicator.Speed.Skip ||
				this.CurrentSpeed == GuiCommunicator.Speed.AutoBack
			)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.ManualLow;
			}
		}

		/**
		 * オプションメッセージの自動進行時の速度を、現在の自動進行速度から次の速度段階に変化させる.
		 * 自動低速，自動標準，自動高速の順に循環する．
		 */
		public void ChangeNextAuto()
		{
			// Any speed outside the three auto levels is left unchanged, so this never starts auto
			// mode by itself.
			if(this.CurrentSpeed == GuiCommunicator.Speed.AutoLow)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoNormal;
			}
			else if(this.CurrentSpeed == GuiCommunicator.Speed.AutoNormal)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoHigh;
			}
			else if(this.CurrentSpeed == GuiCommunicator.Speed.AutoHigh)
			{
				this.CurrentSpeed = GuiCommunicator.Speed.AutoLow;
			}
		}

		/**
		 * オプションメッセージの速度を自動逆送りに変更する．
		 */
		public void Change2Back()
		{
			this.CurrentSpeed = GuiCommunicator.Speed.AutoBack;
		}

		/**
		 * 情報をクローンしたオプションメッセージを返す.
		 * @return {GuiCommunicator.OptionMessage}
		 */
		public GuiCommunicator.OptionMessage Clone()
		{
			// Every field is a value type (Color, bool, enum), so the shallow copy does not share
			// state with the original.
			return (GuiCommunicator.OptionMessage)this.MemberwiseClone ();
		}
	}

	/**
	 * 選択肢メッセージクラス.
	 *
	 * @field {int} SelectedIndex -- 選択されたシナリオのインデックス．
	 */
	public class SelectMessage : GuiCommunicator.IMessage
	{
		public int SelectedIndex;
	}

	/**
	 * エラーメッセージクラス.
	 *
	 * @field {bool} IsFinishing -- プログラムを終了するかのフラグ．
	 */
	public class ErrorMessage : GuiCommunicator.IMessage
	{
		public bool IsFinishing;
	}

	/**
	 * メニューメッセージクラス.
	 *
	 * @field {bool} IsShown -- メニューを開いているかのフラグ．
	 */
	public class MenuMessage : GuiCommunicator.IMessage
	{
		public bool IsShown;
	}

	/**
	 * 終了メッセージクラス.
	 *
	 * Finish所望の際に飛ぶ先の情報を保持している.
	 *
	 * @field {GuiCommunicator.FinishDestination} Destination -- Finish所望の際に飛ぶ先
	 */
	public class FinishMessage : GuiCommunicator.IMessage
	{
		public GuiCommunicator.FinishDestination Destination;
	}

	/**
	 * 文字送り速度の種類.
	 */
	public enum Speed
	{
		/// <summary>
		/// ManualLow is the zero value, so it is the speed of any OptionMessage until one is set.
		/// </summary>
		ManualLow,
		ManualNormal,
		ManualHigh,
		AutoLow,
		AutoNormal,
		AutoHigh,
		Skip,
		AutoBack
	}

	/**
	 * 別ダイアログからStoryGamingへ飛ぶ際の遷移先.
	 */
	public enum FinishDestination
	{
		DEFAULT,
		HOME,
		SELECT,
		STORY_SELECT,
		EXTRA_SELECT
	}

	/**
	 * メッセージの受け取りを表現するデリゲート.
	 *
	 * オプションダイアログと再生ロジックの間のメッセージ受け取りで利用する.
	 */
	public delegate void ReceiveMessageHandler(MonoBehaviour o, GuiCommunicator.IMessage m);
}

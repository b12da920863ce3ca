/// <summary>
/// GUIとゲーム進行間で行うメッセージのやりとりクラスを集めたもの.
/// </summary>
public partial class GuiCommunicator
{
	/**
	 * メッセージクラスの共通インターフェース.
	 *
	 * StoryHandler.OnReceiveMessageが受け取るメッセージはこれを実装する.
	 */
	public interface IMessage
	{
	}
}

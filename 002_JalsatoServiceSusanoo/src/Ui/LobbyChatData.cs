/*
 * Holds one chat message: the sender's name, whether it is the local player's own message, and the
 * text, all set once by the constructor. The public prev and next links and the y and height
 * values are left at null and 0 by the constructor for other code to fill in.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//チャットデータクラス
	//--------------------------------------------------
	public class LobbyChatData
	{
		//==================================================
		//チャット制御
		//==================================================
		public LobbyChatData prev, next;
		public float y, height;

		//==================================================
		//変数
		//==================================================
		string userName;
		bool isSelf;
		string message;

		//==================================================
		//Getter
		//==================================================
		public string UserName
		{
			get { return this.userName; }
		}

		public bool IsSelf
		{
			get { return this.isSelf; }
		}

		public string Message
		{
			get { return this.message; }
		}

		//==================================================
		//コンストラクタ
		//==================================================
		public LobbyChatData(string userName, bool isSelf, string message)
		{
			this.userName = userName;
			this.isSelf = isSelf;
			this.message = message;
		}
	}
}

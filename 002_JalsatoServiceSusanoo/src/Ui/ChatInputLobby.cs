/*
 * Backs a chat input area that reports through events rather than return values. Pressing the
 * plain button raises START_INPUT. setMessage stores text and shows it in the field. Pressing send
 * raises ON_SEND with the stored text and then clears it. init wires the handlers and must run
 * after construction, and finalize removes them.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ChatInputLobby : ViewBase
	{
		private SubButton _btnSend;
		private LWF.Button _btn;
		private LWF.Movie _inputMaskSet;
		private string _message;
		private string TXT_message = "txtMessage";

		public ChatInputLobby(LWF.Movie mc) : base(mc)
		{
			this._btnSend = new SubButton(this.mc.SearchMovieInstance("btnSendLobby"));
			this._btn = ButtonSearcher.search(this.mc, "btn");
			this._inputMaskSet = this.mc.SearchMovieInstance("inputMaskSet");
		}

		public static string START_INPUT = "START_INPUT_ChatInputLobby";
		public static string ON_SEND = "ON_SEND_ChatInputLobby";
		public void init()
		{
			this._btn.AddEH(LwfButtonEvent.PRESS, () =>
			{
				this.DispatchE(START_INPUT);
			});

			this._btnSend.AddEH(SubButton.PRESS, () =>
			{
				this._onSend();
			});
			this._btnSend.init();

			this._inputMaskSet.SetText(TXT_message, string.Empty);
		}

		public void setMessage(string message)
		{
			this._message = message;
			this._inputMaskSet.SetText(this.TXT_message, message);
		}

		public string getMessage()
		{
			// Reads the text shown in the field, which can differ from the stored _message that
			// _onSend actually sends.
			return this._inputMaskSet.GetText(TXT_message);
		}

		private void _onSend()
		{
			this._btnSend.enable();
			// Null or empty stored text sends nothing, so a send press without a prior setMessage
			// has no effect.
			if(this._message == null || this._message == string.Empty)return;
			this.DispatchEventE(ON_SEND, this._message); 
			// The stored text and the field are both cleared, so pressing send again does nothing
			// until setMessage is called.
			this._message = string.Empty;
			this._inputMaskSet.SetText(TXT_message, string.Empty);
		}

		public override void finalize()
		{
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this._btn = null;
			this._btnSend.ClearEH(SubButton.PRESS);
			this._btnSend.finalize();
			this._btnSend = null;
			this._inputMaskSet = null;
			base.finalize();
		}
	}
}

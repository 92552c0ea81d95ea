/*
 * Defines exceptions that carry an error code, an optional handling parameter and a flag that
 * suppresses logging; ProcessorException adds a LitJson payload.
 */
using System;

namespace Jalsato.Ville
{
	[System.Serializable]
	public class AnimalException : Exception
	{
		// ErrorCodeの文字列には抽象クラスの実装クラスを特定可能な文字列を入力する
		public string   ErrorCode;
		// 可変長引数が増えるようになったので参照できるようにデータを設定
		public object   HandleParam;
		public bool SuppressLog;	// ログ出力抑止

		/// <summary>
		/// Signature for error callbacks that receive the name of the next state and its associated
		/// data.
		/// </summary>
		public delegate void ErrorHandlingDelegator(string pNextState, object pData);

		public AnimalException(string pErrorCode, string pMessage, object pHandleParam = null, bool pSuppressLog = false) : base(pMessage)
		{
			this.ErrorCode = pErrorCode;
			this.HandleParam = pHandleParam;
			this.SuppressLog = pSuppressLog;
		}
	}

	[System.Serializable]
	public class ProcessorException : AnimalException
	{
		/// <summary>
		/// JSON data attached at construction and exposed as a public field.
		/// </summary>
		public LitJson.JsonData mData;

		public ProcessorException(string pErrorCode, string pMessage, LitJson.JsonData pData, object pHandleParam = null, bool pSuppressLog = false) : base(pErrorCode, pMessage, pHandleParam, pSuppressLog)
		{
			this.mData = pData;
		}
	}
}

/// <summary>
/// Immutable pairing of a chat phrase's text id with its display text.
/// </summary>
public class BattleChatPhraseData
{
	public BattleChatPhraseData(uint textId, string text)
	{
		this.textId = textId;
		this.text = text;
	}

	public uint textId
	{
		get; private set;
	}

	public string text
	{
		get; private set;
	}
}

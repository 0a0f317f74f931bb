/// <summary>
/// How a scripted animation repeats: once, from the start again, or forward then back.
/// </summary>
public enum FCScriptAnimLoopType
{
	OneTime,
	Continuous,
	BackAndForth
}

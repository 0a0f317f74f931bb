/// <summary>
/// A switch shared with a running effect (e.g. a star spew): turning _enabled off tells it to skip
/// to its end.
/// </summary>
public class FlowControl
{
	public bool _enabled;
}

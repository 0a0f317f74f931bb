/// <summary>
/// Lists six bonus game kinds, numbered implicitly from zero in declared order.
/// </summary>
public enum SlotMachineBonusGameType
{
	OldBonus,
	Pachinko,
	WhackAMole,
	PeterPan,
	ProgressivePick,
	GenericMinigame
}

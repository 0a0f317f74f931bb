/// <summary>
/// The themes of old saves, which stored unlocked machines by these ordinals. Order and values
/// must never change (Migrations turns the ordinals back into names).
/// </summary>
public enum SlotMachineThemeTypeLegacy
{
	Tropical = 0,
	Underwater = 1,
	Egypt = 2,
	Shipwreck = 3,
	Paris = 4,
	Fairy = 5,
	CircusOfWonders = 6,
	WildWest = 7,
	Vegas = 8,
	NorthPole = 9,
	Samurai = 10,
	RedRidingHood = 11,
}

/// <summary>
/// Lists five values, each a group and an option joined by an underscore.
/// </summary>
public enum ExperimentVariants {
	EgyptTuning_Base,
    EgyptTuning_Smooth,
    EgyptTuning_Spiky,
    BonusGameType_Original,
    BonusGameType_Pachinko
}

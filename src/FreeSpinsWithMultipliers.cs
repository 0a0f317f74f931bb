/// <summary>
/// Free spins with wild multipliers: during free spins every wild draws one of the three values
/// of the chosen option (x2x3x5 gives 2, 3 or 5, each as likely), and wins pay as with
/// WildsMultiplier. The option is picked on the free-spins start screen and saved, so free spins
/// resumed after a restart keep it.
/// </summary>
public class FreeSpinsWithMultipliers : WildsMultiplier
{
	public enum Multipliers
	{
		x2x3x5,
		x3x5x8,
		x5x8x10,
		x8x10x15,
		x10x15x30
	}

	private static readonly int[][] _values = new int[][]
	{
		new int[] { 2, 3, 5 },
		new int[] { 3, 5, 8 },
		new int[] { 5, 8, 10 },
		new int[] { 8, 10, 15 },
		new int[] { 10, 15, 30 }
	};

	private Multipliers _option;

	protected override void Init()
	{
		base.Init();
		_option = PersistedDataChangeInfoCustomFreeSpinsMultiplier.GetMultipliers(_brain);
	}

	public void SetStartingOption(Multipliers option)
	{
		_option = option;
		FC.Debug.Log("FreeSpinsWithMultipliers: option " + option);
	}

	protected override bool IsActive()
	{
		return _model._isFreeSpinning;
	}

	protected override int DrawMultiplier()
	{
		int[] values = _values[(int)_option];
		return values[_brain._secureRnd.Next(values.Length)];
	}
}

using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Scatter pays: a Hi_Scatter win pays a multiple of the total bet by how many scatters landed,
/// _payoutMultiplier for one, _payoutMultiplierX2 for two, up to _payoutMultiplierX5 for five or
/// more. The paytable shows the same five values. The free spins the scatters give are unchanged.
/// </summary>
public class CustomScatterPayout : CustomMechanics
{
	[JsonSerialize]
	public float _payoutMultiplier;
	[JsonSerialize]
	public float _payoutMultiplierX2;
	[JsonSerialize]
	public float _payoutMultiplierX3 = 2f;
	[JsonSerialize]
	public float _payoutMultiplierX4 = 10f;
	[JsonSerialize]
	public float _payoutMultiplierX5 = 50f;

	protected override void Init()
	{
		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}

	public override void Unload()
	{
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	/// <summary>
	/// Runs inside the resolver, while payouts may still be set; the summary later multiplies the
	/// payout by the bet.
	/// </summary>
	private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawResults)
	{
		foreach (PaylineResult result in rawResults._scatter)
		{
			if (result._symbol == SymbolValue.Hi_Scatter)
			{
				result._payOut = PayoutForCount(result._count);
			}
		}
	}

	private float PayoutForCount(int count)
	{
		switch (Mathf.Min(count, 5))
		{
			case 1:
				return _payoutMultiplier;
			case 2:
				return _payoutMultiplierX2;
			case 3:
				return _payoutMultiplierX3;
			case 4:
				return _payoutMultiplierX4;
			case 5:
				return _payoutMultiplierX5;
			default:
				return 0f;
		}
	}
}

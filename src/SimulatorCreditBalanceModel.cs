/*
 * Tallies credit changes for simulation runs, keeping winnings, losses and a running balance in
 * plain fields.
 */
using UnityEngine;

public class SimulatorCreditBalanceModel : CreditBalanceModel
{
    public double _creditsWon = 0.0;
    public double _creditsLost = 0.0;
    public double _balance = 0.0;
    public SimulatorCreditBalanceModel():base(true)
    {

    }

    public override void AddCredits(double amt, bool addToView = false, Giver giver = Giver.Normal, double betOverride = 0)
    {
        // Zero and negative amounts go to _creditsLost, which therefore sums to a negative number;
        // +50 then -20 leaves won 50, lost -20, balance 30.
        if (amt > 0.0)
            _creditsWon += amt;
        else
            _creditsLost += amt;

        _balance += amt;
    }
}

/*
 * Resolves payouts for the "Anywhere Matching" win type, where a payline pays when three or more
 * equal, eligible symbols sit side by side anywhere along it. For wilds, HandleWilds collects the
 * nearest non-wild symbol on each side of each wild. ProcessWilds then recursively writes those
 * candidates into the symbols array and scores each arrangement with GetPayoutForPayline, keeping
 * the highest payout. The caller's symbols array is overwritten in place during this search.
 */
using System.Collections.Generic;

/// <summary>
/// Resolver that determines how the spins are awarded when "Anywhere Matching" win type is selected
/// </summary>
public class SlotMachineSpinResolverAnywhereMatchingModel : SlotMachineSpinResolverModel
{
    public SlotMachineSpinResolverAnywhereMatchingModel(Brain brain) : base(brain)
    {
    }

    #region OVERRIDEN METHODS: SlotMachineSpinResolverModel

    /// <summary>
    /// Handles all the calculations with wilds
    /// </summary>
    protected override PaylineResult HandleWilds(SymbolValue[] symbols, int[] positions, int wildsCount)
    {
        // Each inner list holds the replacement candidates for one wild, in order of appearance,
        // and the map ties that list's index back to the wild's slot in symbols.
        List<List<SymbolValue>> wildValues = new List<List<SymbolValue>>();
        Dictionary<int, int> wildValuesIndexToPositionMap = new Dictionary<int, int>();
        int currentWildValuesIndex = 0;

        for (int i = 0; i < symbols.Length; i++)
        {
            if (symbols[i] == SymbolValue.Hi_Wild)
            { // this symbol is wild        
              // each wild should have 2 boundaries: symbols at left and right positions 

                wildValues.Add(new List<SymbolValue>());
                wildValuesIndexToPositionMap.Add(currentWildValuesIndex, i);

                // Both scans step past neighbouring wilds, so in A, W, W, B both wilds get
                // candidates A and B. A wild at an edge, or with only wilds on one side, gets a
                // single candidate.
                for (int left = i - 1; left >= 0; left--)
                {
                    if (symbols[left] != SymbolValue.Hi_Wild)
                    {
                        wildValues[currentWildValuesIndex].Add(symbols[left]);
                        break;
                    }
                }

                for (int right = i + 1; right < symbols.Length; right++)
                {
                    if (symbols[right] != SymbolValue.Hi_Wild)
                    {
                        wildValues[currentWildValuesIndex].Add(symbols[right]);
                        break;
                    }
                }

                currentWildValuesIndex++;
            }
        }

        PaylineResult results = ProcessWilds(wildValues, wildValuesIndexToPositionMap, 0, symbols, positions);
        return results;
    }

    /// <summary>
    /// For every wild position, goes through symbols boundaries(left and right) and finds the frame with greatest win
    /// </summary>
    private PaylineResult ProcessWilds(List<List<SymbolValue>> wildValues, Dictionary<int, int> wildValuesIndexToPositionMap, int currentWildValuesIndex, SymbolValue[] symbols, int[] positions)
    {
        PaylineResult resultWithHighestPayment = null;
        float highestPayment = 0;

        // Every candidate of this wild is combined with all candidates of the later wilds through
        // recursion. For A, W, B, W, A, the first wild tries {A, B} and the second tries {B, A}.
        for (int wildBoundValueIndex = 0; wildBoundValueIndex < wildValues[currentWildValuesIndex].Count; wildBoundValueIndex++)
        {
            // The write is never undone, so when this level is scored, the later wilds still hold
            // whatever value they last had.
            symbols[wildValuesIndexToPositionMap[currentWildValuesIndex]] = wildValues[currentWildValuesIndex][wildBoundValueIndex];
            PaylineResult results = GetPayoutForPayline(symbols, positions);

            // Strict greater-than keeps the earliest arrangement on ties.
            if (resultWithHighestPayment == null || results._payOut > highestPayment)
            {
                highestPayment = results._payOut;
                resultWithHighestPayment = results;
            }

            if (currentWildValuesIndex + 1 < wildValues.Count)
            {
                results = ProcessWilds(wildValues, wildValuesIndexToPositionMap, currentWildValuesIndex + 1, symbols, positions);
                if (results._payOut > highestPayment)
                {
                    highestPayment = results._payOut;
                    resultWithHighestPayment = results;
                }
            }

        }

        return resultWithHighestPayment;
    } 

    /// <summary>
    /// Determines the payout for the payline
    /// </summary>
    /// <param name="symbols">Symbols on the payline</param>
    /// <param name="positions">Positions of the symbols on the payline</param>
    /// <returns>Payline result</returns>
    protected override PaylineResult GetPayoutForPayline(SymbolValue[] symbols, int[] positions)
    {
        // Returns the leftmost qualifying run, not the longest. For C, A, A, A, B, the scan resets
        // to A at index 1 and counts to 3 at index 3. At B it returns a run of 3 starting at 4 - 3
        // = 1.
        SymbolValue checkSymbol = symbols[0];
        int matchedInARow = 1;

        for (int i = 1; i < symbols.Length; i++)
        {
            // A run's first symbol is only compared. Each follower must equal it and also be in
            // _symbolsForMatchInARow, so an ineligible or None symbol never counts past 1.
            if (symbols[i] == checkSymbol && _symbolsForMatchInARow.Contains(symbols[i]) && symbols[i] != SymbolValue.None)
            {
                matchedInARow++;
            }
            else
            {
                if (matchedInARow >= 3)
                {
                        return new PaylineResult(_slotMachineModel,
                            PaylineResultMatchType.InARow,
                            checkSymbol,
                            matchedInARow,
                            false,
                            string.Empty,
                            i - matchedInARow,
                            1)
                        { _symbolPositions = positions };
                }
                else
                {
                    matchedInARow = 1;
                    checkSymbol = symbols[i];
                }
            }
        }

        // The start index is Length minus the run, so B, A, A, A gives 4 - 3 = 1.
        if (matchedInARow >= 3) // edge case: detect win when the run reaches the end of the payline
        {
                return new PaylineResult(_slotMachineModel,
                    PaylineResultMatchType.InARow,
                    checkSymbol,
                    matchedInARow,
                    false,
                    string.Empty,
                    symbols.Length - matchedInARow,
                    1)
                { _symbolPositions = positions };
        }
       
        // With no qualifying run, the result is built from the slot machine model alone.
        return new PaylineResult(_slotMachineModel);
    }

    #endregion
}

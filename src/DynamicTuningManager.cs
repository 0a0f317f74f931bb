/*
 * Keeps a list of tuning entries from tuning data updates, and on each slot machine spin activates
 * the first entry whose IsValid check passes. It also shows that entry in the slot machine debug
 * text. The constructor stores itself as the static instance and subscribes GotSpin and
 * GotTuningData, so the brain's slot machine model and TuningDataManager.instance must already
 * exist when it runs. The spend properties read their figures from IAPManager and the brain's
 * persisted purchases.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicTuningManager
{

    public int _spinsSincePurchase;

    private Brain _brain;

    private List<DynamicTuningInfo> _tuning = new List<DynamicTuningInfo>();

    /// <summary>
    /// Set by the constructor, so each new manager replaces the previous one here.
    /// </summary>
    public static DynamicTuningManager instance;

    public DynamicTuningManager(Brain brain)
    {
        instance = this;
        _brain = brain;

        var pd = _brain._pd;

        // listen for new spins
        _brain._slotMachineModel._onSlotMachineSpin += GotSpin;

        // listen for tuning data updates
        TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
    }

    /// <summary>
    /// Returns Unity's Time.time, the seconds since the app started, with no offset for any session
    /// start.
    /// </summary>
    public float _timeSinceSessionStart
    {
        get
        {
            return Time.time;
        }
    }

    /// <summary>
    /// A null or empty array leaves the current list untouched, so an update without tuning keeps
    /// the earlier entries active.
    /// </summary>
    public void GotTuningData(TuningData data)
    {
        if ((data.dynamicTuningInfo != null) && (data.dynamicTuningInfo.Length > 0))
        {
            FC.Debug.Log("DynamicTuning: GotDynamicTuning! Num tuning: " + data.dynamicTuningInfo.Length);
            _tuning = data.dynamicTuningInfo.ToList();
        }
        else
        {
            FC.Debug.Log("DynamicTuning: No dynamic tuning!");
        }
    }

    /// <summary>
    /// List order sets priority: the first valid entry wins, and the result is null when the list
    /// is empty or no entry is valid.
    /// </summary>
    DynamicTuningInfo GetNewDynamicTuning()
    {
        if (_tuning != null && _tuning.Count > 0)
        {
            for (int i = 0; i < _tuning.Count; i++)
            {
                if (_tuning[i].IsValid())
                {
                    return _tuning[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The spin count argument is not used. Every spin re-runs the lookup and calls Activate again
    /// while an entry stays valid. With no valid entry, the debug text is cleared.
    /// </summary>
    void GotSpin(int spins)
    {
        var inf = GetNewDynamicTuning();
        if (inf != null)
        {
            SlotMachine.SetSlotMachineDebugText("Dynamic Tuning: Applying tuning: " + inf.ToString());
            FC.Debug.Log("DynamicTuning is current, so just activating it");
            inf.Activate();
        }
        else
        {
            SlotMachine.SetSlotMachineDebugText(string.Empty);
        }
    }

    public float _usdSpentToday { get { return IAPManager.instance._USDSpendToday; } }
    /// <summary>
    /// Sums price times purchase count for each SKU. For example, a 4.99 SKU bought twice adds
    /// 9.98. Returns 0 when purchasedSkus is null or empty.
    /// </summary>
    public float _usdSpentTotal
    {
        get 
        {
            var pd = _brain._pd;
            if (pd.purchasedSkus != null && pd.purchasedSkus.Count > 0)
            {
                float usdSpent = 0;
                foreach (var kvp in pd.purchasedSkus)
                {
                    usdSpent += IAPManager.instance.GetUsdPriceForSku(kvp.Key) * kvp.Value;
                }
                return usdSpent;
            }
            return 0;
        }
    }
}

/*
 * Debug console commands, registered through CUDLR Command attributes, that pass straight through
 * to game singletons to force or reset promos, sync and save cloud data, print IDs and memory
 * stats, and list known SKUs. The commands share no state of their own and can run in any order.
 */
using UnityEngine;
using CUDLR;

public static class MelroNor
{

    /* You can use this class to add specific autocomplete commands for your game */

    [Command("promo showpromo", "Sends down a request for a new promo and refreshes. end in \"clear\" to clear all previously forced promos", true)]
    public static void CudlrShowPromo(string[] args)
    {
        // The first argument is the promo ID and is required, so an empty call only logs a warning
        // and returns.
        if ((args == null) || (args.Length == 0))
        {
            FC.Debug.LogWarning("promo showpromo - error, requires 1 or more argument (the IDs of the promos you want to grab from the server).");
            return;
        }

        string containerText = string.Empty;

        // The second argument is container text unless it is "clear". For example,
        // ["42","banner","clear"] gives container "banner" with clearing on, and ["42","clear"]
        // gives empty container text with clearing on.
        if ((args.Length > 1) && (args[1] != "clear"))
        {
            containerText = args[1];
        }

        // The clear flag comes from the last argument, whatever the argument count.
        PromoManager.instance.ForcePromo(args[0], args[args.Length - 1] == "clear", containerText);
    }

    [Command("promo reset", "Resets all promos, and deletes downloaded promos", true)]
    public static void CudlrPromoReset()
    {
        // Resetting first deletes the downloaded promos, so the refresh that follows starts from
        // nothing.
        PromoManager.ResetPromos();
        PromoManager.RefreshPromos();
    }

    [Command("promo list", "Serializes and debug logs the promo data holder", true)]
    public static void CudlrListPromos()
    {
        PromoManager.ListPromos();
    }

    [Command("promo refresh", "resets all the view stats of your promos", true)]
    public static void CudlrPromoRefresh()
    {
        PromoManager.RefreshPromos();
    }

    [Command("cloud sync", "resets your coins to 0 and then does a cloud sync on your current guid", true)]
    public static void CudlrCloudSync()
    {
		// Adding the negated coin count brings the balance to zero before the save for the current
		// guid is downloaded.
		Brain.instance._credits.AddCredits(-DataPersister.instance._data.numCoins, true, CreditBalanceModel.Giver.Normal, 0d);
        UiManager.instance.GotExistingGuidSoShowDialogAndDownloadExistingSave(DataPersister.instance._data.guid, false);
    }

    [Command("force save", "forces a cloud save", true)]
    public static void CudlrForceSave()
    {
        DataPersister.instance.SaveData(true);
    }

    [Command("save hash", "prints your save hash message", true)]
    public static void CudlrPrintSaveHash()
    {
        FC.Debug.Log(DataPersister.instance._data.GetHashMessage());
    }

    [Command("guid", "prints your guid and other IDs", true)]
    public static void CudlrPrintGuid()
    {
        FC.Debug.Log("guid             : " + DataPersister.instance._data.guid);
        FC.Debug.Log("device id        : " + HelperMethods.DeviceId);
        FC.Debug.Log("sn id            : " + DataPersister.instance._FacebookUserId);
        FC.Debug.Log("advertising id   : " + AdjustExtension.AdvertisingId);
        FC.Debug.Log("android id       : " + AdjustExtension.AndroidId);
    }

    [Command("memory print", "prints memory stats", true)]
    public static void CudlrMemoryPrint()
    {
        FC.Debug.Log(Brain.instance.GetMemoryDebugMessage());
    }

    [Command("memory warning", "send memory warning message", true)]
    public static void CudlrMemoryWarning()
    {
        // The memory warning is raised with a null argument, and stats are collected again so the
        // printed message shows the state after the warning.
        Brain.instance.ReceivedMemoryWarning(null);
        Brain.instance.CollectMemoryStats(false);
        FC.Debug.Log(Brain.instance.GetMemoryDebugMessage());
    }

    [Command("skus", "prints all the skus you know about", true)]
    public static void CudlrPrintSkus()
    {
        // Logs each known SKU key with its stored price.
        foreach (var kvp in IAPManager.instance._skuPrices)
        {
            FC.Debug.LogFormat("{0} => {1}", kvp.Key, kvp.Value);
        }
    }
}

/*
 * Holds static helpers that rewrite PersistedData in place. UpdateLastPlayedAndUnlockedThemes
 * converts stored unlocked-machine ordinals into SlotMachineThemeTypeLegacy names, and
 * UpdateLastDayPlayed moves the last day played back one day. The class also keeps an ordered list
 * of theme names that its static constructor builds.
 */
using UnityEngine;
using System.Collections.Generic;


// place any Brain related migrations here, or game logic changes
// this really keep old code isolated from new code so that our core Brain, etc doesn't have to change much
public static class Migrations
{
    /// <summary>
    /// Filled once, in this order, by the static constructor before any member of the class is
    /// first used.
    /// </summary>
    static List<string> _oldSVOrderedStringName;

    static Migrations()
    {
        _oldSVOrderedStringName = new List<string>();
        _oldSVOrderedStringName.Add("Tropical");
        _oldSVOrderedStringName.Add("Underwater");
        _oldSVOrderedStringName.Add("Egypt");
        _oldSVOrderedStringName.Add("Shipwreck");
        _oldSVOrderedStringName.Add("Paris");
        _oldSVOrderedStringName.Add("Fairy");
        _oldSVOrderedStringName.Add("CircusOfWonders");
        _oldSVOrderedStringName.Add("WildWest");
        _oldSVOrderedStringName.Add("Vegas");
        _oldSVOrderedStringName.Add("NorthPole");
        _oldSVOrderedStringName.Add("Samurai");
        _oldSVOrderedStringName.Add("RedRidingHood");
        _oldSVOrderedStringName.Add("China");
        _oldSVOrderedStringName.Add("Totem");
        _oldSVOrderedStringName.Add("Sugar");
        _oldSVOrderedStringName.Add("SnowWhite");
        _oldSVOrderedStringName.Add("Olympus");
        _oldSVOrderedStringName.Add("Stonehenge");
        _oldSVOrderedStringName.Add("CountryFarm");
        _oldSVOrderedStringName.Add("Atlantis");
        _oldSVOrderedStringName.Add("Rome");
        _oldSVOrderedStringName.Add("Camping");
        _oldSVOrderedStringName.Add("Halloween");
        _oldSVOrderedStringName.Add("Mayan");
        _oldSVOrderedStringName.Add("Jurassic");
        _oldSVOrderedStringName.Add("Thanksgiving");
        _oldSVOrderedStringName.Add("Christmas");
        _oldSVOrderedStringName.Add("TimesSquare");
        _oldSVOrderedStringName.Add("Madagascar");
        _oldSVOrderedStringName.Add("Venetian");
        _oldSVOrderedStringName.Add("Speedway");
        _oldSVOrderedStringName.Add("Dragon");
        _oldSVOrderedStringName.Add("Gorilla");
        _oldSVOrderedStringName.Add("Panda");
        _oldSVOrderedStringName.Add("Jewel");
        _oldSVOrderedStringName.Add("Oktoberfest");
        _oldSVOrderedStringName.Add("HotChilli");
        _oldSVOrderedStringName.Add("Jaguar");

    }

    /// <summary>
    /// Builds a new set and replaces unlockedMachines with it, so any entry that is not converted
    /// is lost. For example, {"0","5","Vegas","15"} keeps only the enum names for 0 and 5. Names
    /// are dropped because they fail int parsing, so this must run only on data that still holds
    /// ordinals, and running it again would empty the set.
    /// </summary>
    public static void UpdateLastPlayedAndUnlockedThemes(PersistedData data)
    {
        HashSet<string> _hsetNewUnlockedThemes = new HashSet<string>();
        foreach (string unlockStr in data.unlockedMachines)
        {
            int themeEnumOrdinal = -1;
            // Accepts only ordinals from 0 to 11 inclusive. Duplicate ordinals collapse in the
            // HashSet.
            if (int.TryParse(unlockStr, out themeEnumOrdinal) && themeEnumOrdinal >= 0 && themeEnumOrdinal < 12)
            {
                // the stored data is actually an ordinal
                string themeEnumStr = ((SlotMachineThemeTypeLegacy)themeEnumOrdinal).ToString();

                _hsetNewUnlockedThemes.Add(themeEnumStr);
            }
        }
        data.unlockedMachines = _hsetNewUnlockedThemes;
    }

    /// <summary>
    /// Only a date that HelperMethods.IsSet accepts is changed. Each call moves it back one more
    /// day, so it must run once per data set.
    /// </summary>
    public static void UpdateLastDayPlayed(PersistedData data)
    {
        if (HelperMethods.IsSet(data.lastDayPlayed))
        {
            data.lastDayPlayed = data.lastDayPlayed.AddDays(-1);
        }
    }


}

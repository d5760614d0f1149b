/*
 * Holds a racer's profile and current car choice and converts it to and from a Photon hashtable so
 * it can be sent over the network. GetHashTable writes each field under a short string key and
 * SetFromHashTable reads those same keys back, so the two methods must be changed together.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PlayerInfo {
    public string name;

    public int helmetID;
    public float bestET;
    public float bestSpeed;
    public float numWins;
    public float winsPercentage;
    public float careerWinsPercentage;
    public float dialInTime;

    public int finalsParticipated;
    public int finalsWon;

    public int selectedClassIndex;
    public int selectedCarID;

    public PlayerInfo() {}

    public PlayerInfo(Hashtable hashtable) {
        SetFromHashTable(hashtable);
    }

    public Hashtable GetHashTable() {
        Hashtable playerInfo = new Hashtable();
        playerInfo.Add("PN", name);

        playerInfo.Add("HI", helmetID);
        playerInfo.Add("ET", bestET);
        playerInfo.Add("SP", bestSpeed);
        playerInfo.Add("NW", numWins);
        playerInfo.Add("WP", winsPercentage);
        playerInfo.Add("CP", careerWinsPercentage);
        playerInfo.Add("FP", finalsParticipated);
        playerInfo.Add("FW", finalsWon);
        playerInfo.Add("DI", dialInTime);

        playerInfo.Add("CI", selectedClassIndex);
        playerInfo.Add("SC", selectedCarID);
        return playerInfo;
    }

    public void SetFromHashTable(Hashtable hashtable) {
        foreach (DictionaryEntry item in hashtable) {
            // Entries with non-string or unknown keys are skipped, and fields whose key is missing
            // keep their current values.
            if (!(item.Key is string)) { continue; }

            switch ((item.Key as string)) {
            case "PN": name = item.Value as string; break;

            // Unboxing casts need the exact boxed type, so an int sent where a float is expected
            // throws InvalidCastException; name uses as and becomes null instead.
            case "HI": helmetID = (int)item.Value; break;
            case "ET": bestET = (float)item.Value; break;
            case "SP": bestSpeed = (float)item.Value; break;
            case "NW": numWins = (float)item.Value; break;
            case "WP": winsPercentage = (float)item.Value; break;
            case "CP": careerWinsPercentage = (float)item.Value; break;
            case "FP": finalsParticipated = (int)item.Value; break;
            case "FW": finalsWon = (int)item.Value; break;

            case "DI": dialInTime = (float)item.Value; break;

            case "CI": selectedClassIndex = (int)item.Value; break;
            case "SC": selectedCarID = (int)item.Value; break;
            }
        }
    }
}

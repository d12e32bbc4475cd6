/*
 * Keeps the whole progression in one SaveContainer that is loaded lazily: the first read of
 * saveContainer parses save.json, or starts from the defaults when the file is missing, and every
 * later read returns that same object. Callers change its fields in place and then call Save,
 * which writes the whole container back as indented JSON. The nested serializable classes define
 * the file's layout and the values of a fresh save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's progression, read from a JSON file in the persistent data path the first time it is used.
/// </summary>
public static class SC_SaveManager
{
    private const string s_file_name = "save.json";
    private static SaveContainer _saveContainer;

    public static SaveContainer saveContainer
    {
        get
        {
            // The field stays null if FromJson throws on a malformed file, so each later read
            // tries the file again and throws again.
            if (_saveContainer == null)
            {
                string s_path = Path.Combine(Application.persistentDataPath, s_file_name);
                _saveContainer = File.Exists(s_path) ? JsonUtility.FromJson<SaveContainer>(File.ReadAllText(s_path)) : new SaveContainer();
            }
            return _saveContainer;
        }
    }

    public static void Save()
    {
        // WriteAllText doesn't create missing folders, so the folder is made first;
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Application.persistentDataPath);
        // Going through saveContainer means a Save before any read loads the file and writes it
        // back with the same values.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, s_file_name), JsonUtility.ToJson(saveContainer, true));
    }

    [Serializable]
    public class SaveContainer
    {
        public bool b_isFirstLaunch = true;
        public bool b_gdpr_accepted;
        public bool b_noads;
        public bool b_soundsOn = true;
        public bool b_vibrationsOn = true;
        public int i_levels = 1;
        public int i_Coins;
        public int i_LongJump;
        /// <summary>
        /// Empty until a day is recorded; SC_DailyReward stores the day here as yyyy-MM-dd.
        /// </summary>
        public string s_date_double_coin = "";
        public string s_date_daily_reward = "";
        public MissionsProgression missionsProgression = new MissionsProgression();
        public ShopSave shop = new ShopSave();
    }

    [Serializable]
    public class MissionsProgression
    {
        public int i_DayOfLastMissionStart;
        /// <summary>
        /// Three mission slots; ClearMissions swaps in three fresh ones, each with id 0, no
        /// progress and not completed.
        /// </summary>
        public MissionSave[] missionsArray = { new MissionSave(), new MissionSave(), new MissionSave() };

        public void ClearMissions()
        {
            missionsArray = new MissionSave[] { new MissionSave(), new MissionSave(), new MissionSave() };
        }
    }

    [Serializable]
    public class MissionSave
    {
        public int i_missionID;
        public int i_lastSavedProgression;
        public bool b_missionCompleted;
    }

    [Serializable]
    public class ShopSave
    {
        public string s_normal_clothes = "Liam_Tshirt";
        public string s_head_accessory = "Liam_Hair";
        public string s_special_clothes = "";
        public string s_rope_accessories = "noir_defaut";
        public string s_dances = "Hip Hop Dancing (1)";
        public bool b_is_wearing_special_clothes;
        public List<string> li_normal_clothes = new List<string>();
        public List<string> li_head_accessory = new List<string>();
        public List<string> li_special_clothes = new List<string>();
        public List<string> li_rope_accessories = new List<string>();
        public List<string> li_dances = new List<string>();
    }
}

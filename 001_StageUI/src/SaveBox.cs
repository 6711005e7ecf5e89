/*
 * Serializable player progress and settings, with one shared instance in inst. Load records the
 * file name and reuses the existing instance unless hardReadFromDisk is set. Otherwise it reads
 * the file, or builds data from the template, fills in locale and token, saves, and publishes the
 * locale to G.localeNum.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveBox {
    public static SaveBox inst {
        get;
        private set;
    }

    public string player_name = "player";
    public int locale = -1;

    public string unit_selected;

    public uint token_mob;
    public bool tutor_complete;

    // options
    public bool opt_sound = true;
    public bool opt_shadows = true;
    public int opt_full_framerate = 30;
    public bool opt_haptick = true;

    // client
    public float cl_cam_rotate_decay = 10;
    public float cl_cam_sensivity = 10;
    public float cl_pause_rotate_after_shot = 0.5f;
    public bool cl_marker_bot_see_target;
    public int cl_arena_team_pref;

    // dev
    public string net_game_host = "";
    public string net_meta_host = "";
    public bool dev_random_token;
    public bool dev_keep_stage_on_disconnect;

    public void SaveIt() {
        // Always writes inst, whichever object it is called on. Nothing is saved before Load has
        // set a non-empty file name.
        if (inst != null && _storeFileName != "") {
            string bdata = JsonUtility.ToJson(inst, true);
            FilesTool.SaveJSONStringRT(_storeFileName, bdata);
        }
    }


    [NonSerialized]
    static uint playerToken = 0u;

    /// <summary>
    /// With dev_random_token set, a random token is made once per run and then reused; otherwise
    /// the stored token_mob is returned. Requires Load to have set inst.
    /// </summary>
    public static uint GetToken() {
        if (inst.dev_random_token) {
            if (playerToken == 0u) {
                playerToken = (uint)(UnityEngine.Random.value * uint.MaxValue);
            }
        } else {
            playerToken = inst.token_mob;
        }

        return playerToken;
    }

    public static void Reset2Default() {
    }

    [NonSerialized]
    static string _storeFileName = string.Empty;

    public static void Load(string storeFileName = "", bool hardReadFromDisk = false) {
        // The file name is replaced even when the early return below keeps the existing instance.
        _storeFileName = storeFileName;
        if (inst != null && !hardReadFromDisk) {
            return;
        }

        if (_storeFileName == "" || !FilesTool.FileExistRT(_storeFileName)) {
            Debug.Log("Create progress from template");
            try {
                inst = JsonUtility.FromJson<SaveBox>(FilesTool.LoadFileCFG("player_progress_template.json"));
            } catch (Exception ex) {
                Debug.LogError("FATAL! Can't create player progress from template. " + ex);
                // On failure inst keeps its previous value (null on the first call), and
                // G.localeNum is not set.
                return;
            }

            if (inst.locale == -1) {
                // -1 means unset: a Russian system language gives 0, and any other language gives
                // 1.
                inst.locale = Application.systemLanguage == SystemLanguage.Russian ? 0 : 1;
            }
            inst.SaveIt();
        } else {
            inst = JsonUtility.FromJson<SaveBox>(FilesTool.LoadFileRT(_storeFileName));
        }

        if (inst.token_mob == 0) {
            // The tick count is cast to uint, which keeps its low 32 bits in C#'s default
            // unchecked context.
            inst.token_mob = (uint)System.DateTime.Now.Ticks;
            inst.SaveIt();
        }

        G.localeNum = inst.locale;
    }
}

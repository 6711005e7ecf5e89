/*
 * Serializable message bodies for mission results and player rewards. title_msg starts as an empty
 * string, not null.
 */
using System;

[Serializable]
public class MissionCompleteMsg
{
    public string title_msg = string.Empty;
    public int mission_id;
    public float disconnect;
    public int time_expired;
    public bool is_victory;
    public int damage;
    public int killed;
    public float hit_rate;

    public int xp;
    public int gold;
    public int metal;

    public int star_reward_mission;
}

[Serializable]
public class PlayerRewardMsg
{
    public int xp;
    public int gold;
    public int metal;

    public int mission;

    public int level;
    public int xp_actual;
}

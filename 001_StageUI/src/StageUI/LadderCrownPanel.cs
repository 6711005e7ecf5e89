/*
 * Keeps a scoreboard panel in sync with JSON pages. Each page shows the panel, upserts one row per
 * player from the red and blu arrays, then reorders the row widgets grouped by team. Rows are
 * keyed by guid and kept between pages, so widgets are reused and a player missing from a later
 * page keeps its old row. The static inst points at the last panel that woke.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace StageUI
{
    public class LadderCrownPanel : GModel
    {
        private List<CRow> rows = new List<CRow>();

        public static LadderCrownPanel inst;

        [SerializeField] private LadderPlayerRow playerRowPrefab;

        void Awake()
        {
            inst = this;

            // Widgets placed in the scene are removed, so only rows built from data remain.
            foreach (Transform rowWidget in transform)
            {
                Destroy(rowWidget.gameObject);
            }
            gameObject.SetActive(false);
        }

        public void ParsePage(string jdata)
        {
            gameObject.SetActive(true);
            var page = JSON.Parse(jdata);
            // Each entry is an array of guid, name, frags and a value in which 0 marks the player
            // as killed.
            foreach (JSONNode rowData in page["red"].Values)
            {
                UpdateRow(
                    guid: rowData[0].AsInt,
                    name: rowData[1],
                    team: eTeam.RED,
                    frags: rowData[2].AsInt,
                    killed: rowData[3].AsInt == 0);
            }

            // Blu is processed after red, so a guid listed in both arrays ends up as BLU.
            foreach (JSONNode rowData in page["blu"].Values)
            {
                UpdateRow(
                    guid: rowData[0].AsInt,
                    name: rowData[1],
                    team: eTeam.BLU,
                    frags: rowData[2].AsInt,
                    killed: rowData[3].AsInt == 0);
            }

            OnRebuildLadder();
        }

        private void UpdateRow(int guid, string name, eTeam team, int frags, bool killed)
        {
            var row = rows.Find(x => x.guid == guid);
            if (row == null)
            {
                row = new CRow { guid = guid, uiWidget = Instantiate(playerRowPrefab, transform) };
                rows.Add(row);
            }
            row.visName = name;
            row.team = team;
            row.frags = frags;
            row.killed = killed;
            // The guid is compared as unsigned against Player.ServerGuid to flag the local
            // player's row.
            row.owner = Player.ServerGuid.Value == (uint)guid;
        }

        private void OnRebuildLadder()
        {
            var index = 0;
            // LINQ OrderBy is stable and the comparer looks only at team. Teams therefore come in
            // ascending eTeam order, and rows within a team keep the order in which they were
            // first added.
            var teams = rows.OrderBy(x => x, new RowComparer()).GroupBy(x => x.team);
            foreach (var team in teams)
            {
                foreach (var row in team)
                {
                    // Indices run across teams without restarting: with two rows in the first team
                    // and one in the second, they get 0, 1 and 2.
                    row.uiWidget.transform.SetSiblingIndex(index++);
                    row.uiWidget.VisibleCrownIco(row.hasCrown);
                    row.uiWidget.VisibleDieIco(row.killed);
                    // The owner flag selects the lighter self-player background.
                    row.uiWidget.SetPlayerName(row.visName, row.owner);
                    row.uiWidget.SetTeamColor(row.team);
                }

            }
        }

        private class CRow
        {
            public string visName;
            public LadderPlayerRow uiWidget;
            public int frags;
            public bool hasCrown;
            public bool owner;
            public bool killed;
            public eTeam team;
            public int guid;
        }

        private class RowComparer : IComparer<CRow>
        {
            /// <summary>
            /// Returns 0 for the same team, otherwise orders by team.
            /// </summary>
            public int Compare(CRow x, CRow y)
            {
                if (x.team == y.team)
                    return 0;
                return x.team.CompareTo(y.team);
            }
        }

    }
}

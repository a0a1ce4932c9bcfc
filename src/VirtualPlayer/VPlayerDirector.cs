/*
 * Runs a virtual player through a list of per-board rules, one after another. Play saves the
 * player's current filters as defaults and starts the first rule. SetupPlayer copies that rule's
 * attempts, collection flags and filters into the player before the board is loaded. Update checks
 * every frame: once the player stops by itself after its attempts, the director writes that
 * board's statistics to a JSON file and moves to the next rule, stopping after the last one.
 * CurrentIndex and CurrentProgresion report how far the run has got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VirtualPlayer
{
    public class VPlayerDirector : MonoBehaviour
    {
        /// <summary>
        /// One filter entry of a rule; m_FilterType is matched by exact class name against the
        /// MoveFilter subclasses when the rule is applied.
        /// </summary>
        [System.Serializable]
        public struct FilterRules
        {
            [Filter]
            public string m_FilterType;
            public int m_PreferencePoints;
            [Range(0.0f, 100.0f)]
            public float m_Chance;
        }

        /// <summary>
        /// Settings for one board: which board to load, how many attempts to play, which results to
        /// record, and filters that replace the defaults when the list is non-empty.
        /// </summary>
        [System.Serializable]
        public class PlayerRule
        {
            public string m_BoardName;
            
            [Range(1,100)]
            public int m_Attempts;
            public bool m_CollectForWins;
            public bool m_CollectForLoses;
            public List<FilterRules> m_Filters;
        }
        
        public VPlayer m_Player;

        [SerializeField]
        public List<PlayerRule> m_PlayerRules;

        /// <summary>
        /// Set by Play when there is at least one rule and cleared by Stop; Update only exports and
        /// advances while it is set.
        /// </summary>
        private bool m_Playing = false;
        public bool IsPlaying { get { return m_Playing; } }

        private int m_CurrentIndex = 0;
        public int CurrentIndex { get { return m_CurrentIndex; } }
        public int IndexCount { get { return m_PlayerRules.Count; } }
        public float CurrentProgresion { get { return CalculateProgression(); } }
        
        [Folder]
        public string m_SaveFolder = ".";
        public string m_FilePrefix = "statrun";

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // The player clears its own playing flag once its used attempts reach m_Attempts,
            // which is how the end of a board is detected here.
            if (IsPlaying && m_Player.IsPlaying() == false)
            {
                // Export has to come before advancing, because the file name is built from the
                // current index and that rule's board name.
                ExportPlayerStatistics();
                AdvanceToNextLevel();
            }
        }

        private List<MoveFilter> m_DefaultFilters;
        public void Play()
        {
            if (m_PlayerRules.Count > 0)
            {
                m_CurrentIndex = 0;
                // A copy is needed because GetFilters returns the player's live list, which
                // SetupPlayer empties with ClearFilters.
                m_DefaultFilters = new List<MoveFilter>(m_Player.GetFilters());

                RunPlayer(m_PlayerRules[m_CurrentIndex]);
                m_Playing = true;
            }
            else
            {
                Stop();
            }
        }

        public void Stop()
        {
            if ( m_Player.IsPlaying() )
            {
                m_Player.Stop();
            }
            
            m_Player.InitFilters();
            m_Playing = false;
        }

        private void ExportPlayerStatistics()
        {
            var Rule = m_PlayerRules[m_CurrentIndex];
            // Example: folder ".", prefix "statrun", index 0 and board "Level1" give
            // "./statrun_0_Level1.json".
            string FilePath = m_SaveFolder + "/" + m_FilePrefix + "_" + m_CurrentIndex.ToString() + "_" + Rule.m_BoardName + ".json";

            m_Player.ExportStatisticsToJSON(FilePath);
        }

        /// <summary>
        /// Advance to next board to play
        /// </summary>
        private void AdvanceToNextLevel()
        {
            m_CurrentIndex += 1;
            if (m_CurrentIndex < m_PlayerRules.Count)
            {
                RunPlayer(m_PlayerRules[m_CurrentIndex]);
            }
            else
            {
                // After the last rule the index stays equal to IndexCount, so CalculateProgression
                // counts every rule as done.
                m_CurrentIndex = m_PlayerRules.Count;
                Stop();
            }
        }

        /// <summary>
        /// Apply next rule and play
        /// </summary>
        private void RunPlayer(PlayerRule rule)
        {
            SetupPlayer(rule);

            // start the player
            m_Player.Play(rule.m_BoardName);
        }

        /// <summary>
        /// Set the player with the correct settings according to the rule
        /// </summary>
        /// <param name="rule">Rule from the list</param>
        private void SetupPlayer(PlayerRule rule)
        {
            m_Player.m_Attempts = rule.m_Attempts;
            m_Player.m_CollectForLoses = rule.m_CollectForLoses;
            m_Player.m_CollectForWins = rule.m_CollectForWins;

            // The rule's own filters are created fresh; the saved defaults are used only when the
            // rule lists none.
            m_Player.ClearFilters();
            if (rule.m_Filters.Count > 0)
            {
                var filterClasses = Assembly.GetAssembly(typeof(MoveFilter)).GetTypes().Where(t => t.IsSubclassOf(typeof(MoveFilter))).ToList();
                foreach (var FilterData in rule.m_Filters)
                {
                    // First throws if no MoveFilter subclass has exactly this name.
                    Type filterType = filterClasses.First(f => f.Name == FilterData.m_FilterType);
                    MoveFilter filter = (MoveFilter)Activator.CreateInstance(filterType);
                    filter.Chance = FilterData.m_Chance;
                    filter.m_PreferencePoints = FilterData.m_PreferencePoints;
                    m_Player.AddFilter(filter);
                }
            }
            else
            {
                foreach (MoveFilter filter in m_DefaultFilters)
                    m_Player.AddFilter(filter);
            }
        }

        /// <summary>
        /// Calculate progression percent. Something like attempt/attemptTotal * boardIndex/boardTotal 
        /// </summary>
        private float CalculateProgression()
        {
            // Returns a fraction, not a percent. Example: attempts 10 and 20, index 1, 5 attempts
            // used so far gives (10 + 5) / 30 = 0.5.
            int AttemptsTotal = m_PlayerRules.Sum(r => r.m_Attempts);
            int AttemptsDone = m_PlayerRules.Select((r, i) => new {rule=r, index=i}).Where(v => v.index < m_CurrentIndex).Sum(r => r.rule.m_Attempts);
            if (m_Playing)
            {
                AttemptsDone += m_Player.m_UsedAttempts;
            }
            return (float)AttemptsDone / (float)AttemptsTotal;
        }
    }
}

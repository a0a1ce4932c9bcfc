using System.Collections.Generic;

namespace VirtualPlayer 
{
	public class CollectedStat
	{
		public enum StatisticTypes : int
        {
            ST_MoveCount = 0,
            ST_CombinationCount,
            ST_CubesCollected,
            ST_ShuffleCount,
            ST_Score,
            ST_Objective,
            ST_MPC,
            /// <summary>
            /// ST_Count marks the number of stat types. It has no entry in c_StatisticNames.
            /// </summary>
            ST_Count
		}

        public static readonly Dictionary<StatisticTypes, string> c_StatisticNames = new Dictionary<StatisticTypes, string>()
        {
            { StatisticTypes.ST_MoveCount, "Move Count" },
            { StatisticTypes.ST_CombinationCount, "Combination Count" },
            { StatisticTypes.ST_CubesCollected, "Cubes Collected" },
            { StatisticTypes.ST_ShuffleCount, "Shuffle Count" },
            { StatisticTypes.ST_Score, "Score" },
            { StatisticTypes.ST_Objective, "Objective: " },
            { StatisticTypes.ST_MPC, "MPC" }
        };
	
		/// <summary>
		/// Name of the statistic type. Should be exist into the c_StatisticNames dictionary
		/// </summary>
		public string Name = "NoName";

		/// <summary>
        /// The value of the stat
        /// </summary>
		public float Value = -1;

		/// <summary>
		/// The value is taken as an int and stored in a float field.
		/// </summary>
		public CollectedStat(string name, int value)
		{
			Name = name;
			Value = value;
		}

        public CollectedStat()
        {
        }
    }

    public class OverallStatValue : CollectedStat
    {
        /// <summary>
        /// Maximum value of the stat objects used to calc the average value. Everything called
        /// Overall have the corresponding max and min values as well.
        /// </summary>
        public int Maximum;

        /// <summary>
        /// Minimum value of the stat objects used to calc the average value.
        /// </summary>
        public int Minimum;
    }

	public class VPlayerStatisticsCollector
	{
		/// <summary>
		/// Statistic collection for each move frame. Consider that every move frame may produce
		/// several special actions like shuffling the board or combining.
		/// </summary>
		protected List<CollectedStat> m_FrameStatistic;
		protected List<List<CollectedStat>> m_FramesStatisticCollection;
		public List<List<CollectedStat>> StatisticCollection { 
			get { return m_FramesStatisticCollection; }
			private set {}
		}
	}
}

public class LevelProgressData
{
    #region Public Methods
    /// <summary>
    /// Initializes a new instance of the <see cref="LevelProgressData"/> class for xml serialize
    /// </summary>
    public LevelProgressData () {}

    public LevelProgressData(int LevelID, int Score = 0, int PlayCount = 0)
    {
        this.LevelID = LevelID;
        this.Score = Score;
        this.PlayCount = PlayCount;
        this.ShouldBeSynced = true;
    }
    #endregion

    #region Data Serialize

	/// <summary>
	/// Level Id
	/// </summary>
    public int LevelID
    {
        get;
        set;
    }

    private int score;
    /// <summary>
    /// Highest Score for this level
    /// </summary>
    public int Score
    {
        get
        {
            return score;
        }

        set
        {
			ShouldBeSynced = true;
			score = value;
        }
    }

    private int playCount;
    /// <summary>
    /// How many times player played this level
    /// </summary>
    public int PlayCount
    {
        get
        {
            return playCount;
        }

        set
        {
            if (value > playCount)
            {
                playCount = value;
            }
        }
    }

	/// <summary>
	/// If any value is changed on this level, it should merge to Db on server next time monitor starts.
	/// So mark the flag here.
	/// </summary>
	/// <value>Next time merge to Db or not</value>
	public bool ShouldBeSynced{ get; set; }
    #endregion
}

/*
 * Level node with a high score and play count; both default to zero unless given, and the
 * parameterless form is node 0, locked.
 */
using System.Xml.Serialization;
public class UserLevel : UserNode
{
    public int HighScore;

    public int PlayCount;

	public UserLevel()
	:base()
	{
		this.NodeId = 0;
		this.Unlocked = false;
		this.HighScore = 0;
		this.PlayCount = 0;
	}


    public UserLevel(int levelId, bool unlocked)
	:base()
	{
        this.NodeId = levelId;
        this.Unlocked = unlocked;
		this.HighScore = 0;
		this.PlayCount = 0;
	}

	public UserLevel(int levelId, bool unlocked, int highScore, int playCount)
	:base()
	{
        this.NodeId = levelId;
        this.Unlocked = unlocked;
		this.HighScore = highScore;
		this.PlayCount = playCount;
	}
}

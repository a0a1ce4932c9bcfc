/*
 * A plain data record for one ranked entry in a continuous list.
 */
using UnityEngine;

public class SampleRankData : IContinuousListData
{
	public int rank;
	public int score;
	public string id;
	public string name;
	public Texture profilePic;
	
	public SampleRankData() {}
}

/*
 * One XML-loaded row that maps an unlocked level id to the sequence to go to when the player comes
 * back.
 */
using UnityEngine;

public class ComebackSequenceData
{

	public int LevelID;
    public ComebackSequenceTo GotoSequence;
}

/*
 * Merges UserProgress using only inherited DataMergerAbstract behaviour.
 */
using UnityEngine;
using NorneRel.Data;

public class PlayerProgressMerger : DataMergerAbstract<UserProgress>
{
    public PlayerProgressMerger()
    {

    }
}

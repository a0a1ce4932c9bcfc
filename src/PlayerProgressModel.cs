/*
 * Provides the model for UserProgress, whose default state is a new UserProgress with its own
 * defaults applied.
 */
using UnityEngine;
using NorneRel.Data;

internal class PlayerProgressModel : DataModelAbstract<UserProgress>
{
    public PlayerProgressModel() : base()
    {
    }

    public override void GenerateDefaultData()
    {
        Data = new UserProgress();
        Data.GenerateDefaultData();
    }
}

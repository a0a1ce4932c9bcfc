/*
 * Persisted gold balance; default data resets the amount to zero.
 */
using UnityEngine;

public class GoldData : IUserData
{
    public int Amount;
    
    public GoldData()
    {
    }

    public void GenerateDefaultData()
    {
        Amount = 0;
    }
}

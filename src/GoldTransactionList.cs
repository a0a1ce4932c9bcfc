/*
 * The saved queue of gold transactions. Merging appends the other list's entries after the current
 * ones and does not remove duplicates.
 */
using System.Collections.Generic;

public class GoldTransactionList : List<GoldTransaction>, IUserData
{
    public void GenerateDefaultData()
    {
        Clear();
    }

    public void MergeWith(GoldTransactionList oldGoldTransectionList)
    {
        AddRange(oldGoldTransectionList);
    }
}

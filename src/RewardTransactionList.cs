/*
 * Holds redemption transactions as ready-made JSON strings, stored as user data and posted as a
 * request body. ToJson wraps them unchanged, comma separated, in a rewards array: entries a and b
 * give { "rewards":[a,b]}.
 */
using System.Collections.Generic;

using UnityEngine;
 

public class RewardTransactionList : List<string>, IUserData, IJsonSerializable
{
	public void GenerateDefaultData() {
		Clear();
	}

	public void MergeWith(RewardTransactionList oldRewardTransactionList) {
		AddRange(oldRewardTransactionList);
	}

	public string ToJson() {

		bool first = true;

		string str = "{ \"rewards\":[";

		foreach(string rewardTransaction in this) {

			if(first) {
				first = false;
			}
			else {
				str = str + ",";
			}

			str = str + rewardTransaction;
		}

		str = str + "]}";

		return str;
	}

	public RewardTransactionList()
	{
	}
}

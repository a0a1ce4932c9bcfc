/*
 * Holds one lotto's status and outcome, with an end time defaulting to its UTC creation time.
 */
using JsonFx.Json;
using System;
using UnityEngine;
using System.Xml.Serialization;

public class LottoResult
{
	public enum LottoStatus
	{
		NoLotto	= 0,
		Pending,
		Finished	

	}

	public LottoStatus Status;
	public bool Result;
	public DateTime EndTime = DateTime.UtcNow;

}

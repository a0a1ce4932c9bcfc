/*
 * Gates debug logging by channel and build type, and keeps per-index timing averages.
 * DebugEx.Print writes a prefixed log line only in debug builds and only for enabled channels.
 * ManualProfiler owns a fixed array of timers, each storing its last 30 Start/Stop durations in a
 * ring buffer for averaging.
 */
using System;

using UnityEngine;
using System.Diagnostics;

public static class DebugEx
{
	private const String DEBUG_PREFIX = "$$$$$$$$ ";
	
	private static Channel enabledFlags =	Channel.NotificationManager | Channel.Errors;
	
	public static void Print(Channel channel, String debugString)
	{
		if (!UnityEngine.Debug.isDebugBuild) return;
		// Channel is tested as bit flags, so a message passes when any of its bits is among the
		// enabled ones. Only NotificationManager and Errors print unless enabledFlags changes.
		if ((channel & enabledFlags) != 0)
		{
			UnityEngine.Debug.Log(DEBUG_PREFIX + (debugString ?? String.Empty));
		}
	}
	
	/// <summary>
	/// Calls to Assert, along with their argument expressions, are dropped from builds where
	/// UNITY_EDITOR is not defined.
	/// </summary>
	[Conditional( "UNITY_EDITOR" )]
	public static void Assert(bool condition, String message = "", params String[] tags)
	{
		var strtag = string.Empty;
		foreach (var tag in tags) strtag += "[" + tag +"]";
		strtag += message;
	}
}

public class ManualProfiler
{
	private class Timer
	{
		private const int ELAPSED_TIME_HISTORY_COUNT = 30;

		public Stopwatch stopwatch;
		long[]stopwatchHistory;
		int elapsedTimeIndex;

		public Timer()
		{
			stopwatch = new Stopwatch();
			elapsedTimeIndex = 0;
			stopwatchHistory = new long[ELAPSED_TIME_HISTORY_COUNT];
		}

		public void Start()
		{
			stopwatch.Start();
		}

		public void Stop()
		{
			stopwatch.Stop();
			// ElapsedMilliseconds is whole milliseconds, and Reset then zeroes the stopwatch so
			// the next Start measures a fresh interval.
			stopwatchHistory[elapsedTimeIndex] = stopwatch.ElapsedMilliseconds;
			stopwatch.Reset();
			
			// The index wraps from 30 back to 0, so the newest duration overwrites the oldest.
			elapsedTimeIndex++;
			if (elapsedTimeIndex == ELAPSED_TIME_HISTORY_COUNT)
			{
				elapsedTimeIndex = 0;
			}
		}

		public float GetAverageElapsedTime()
		{
			long sum = 0;

			foreach (var historyStamp in stopwatchHistory)
			{
				sum += historyStamp;
			}

			// The sum is always divided by 30, so slots not yet written count as zero: after three
			// 30 ms runs the result is 90 / 30 = 3 ms.
			return sum / ( float )ELAPSED_TIME_HISTORY_COUNT;
		}
	}

	Timer[] timers;

	public ManualProfiler( int timerCount )
	{
		timers = new Timer[ timerCount ];
		for ( int i = 0; i < timerCount; ++i )
		{
			timers[ i ] = new Timer();
		}
	}

	public void Start( int timerIndex )
	{
		timers[ timerIndex ].Start();
	}

	public void Stop( int timerIndex )
	{
		timers[ timerIndex ].Stop();
	}

	public float GetAverageElapsedTime( int timerIndex )
	{
		return timers[ timerIndex ].GetAverageElapsedTime();
	}
}

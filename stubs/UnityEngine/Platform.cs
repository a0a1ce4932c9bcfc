// Stand-in for the Unity engine: device information, Android Java bridge, the platform social API and engine
// exceptions (no device here).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

	public enum DeviceType { Handheld = 1, Desktop = 3 }

	public static class SystemInfo
	{
		/// <summary>Made once and kept in persistentDataPath, so it stays the same for that data folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "device-id");
				if (File.Exists(file)) return File.ReadAllText(file).Trim();
				var id = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, id);
				return id;
			}
		}
		/// <summary>The machine's model as the system reports it, as Unity does on a desktop.</summary>
		public static string deviceModel
		{
			get
			{
				const string dmi = "/sys/class/dmi/id/product_name";
				try { if (File.Exists(dmi)) { var m = File.ReadAllText(dmi).Trim(); if (m.Length > 0) return m; } } catch (IOException) { } catch (UnauthorizedAccessException) { }
				return RuntimeInformation.OSArchitecture.ToString();
			}
		}
		public static string operatingSystem { get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
		public static DeviceType deviceType { get { return Application.isMobilePlatform ? DeviceType.Handheld : DeviceType.Desktop; } }
	}

	/// <summary>There is no Java VM here: calls do nothing and give the type's default value.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	/// <summary>No platform account is on this machine: sign-in fails, and so does anything that needs it.</summary>
	public static class Social
	{
		sealed class NoUser : SocialPlatforms.ILocalUser
		{
			public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		}
		public static SocialPlatforms.ILocalUser localUser { get; } = new NoUser();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public static void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
	}
}

using System;
using NorneRel.Social;
using NorneRel.Data;
using NorneRel.Account;
using NorneRel.Gold;
using NorneRel.Analytics;
using NorneRel.Purchase;

namespace NorneRel
{
	// Services is a locator class which acts as the controller (similar to an MVC setting)
	public class Services
	{
		/// <summary>
		/// Set by Init and read by sequences such as leaderboards to build backend handlers.
		/// </summary>
		public static string GameID { get; private set; }
		public static string GameToken { get; private set; }
		public static string GameVersion { get; private set; }
		private static IServiceRegistry registry;

		private static ServicesControlManager scm;

		public static bool IsLoggedIn
		{
			get
			{
				if(scm == null)
				{
					return false;
				}
				return scm.IsLoggedIn;
			}
		}

		[Obsolete("This init method is obsolete. Consider using init method without hostnName param", true)]
		public static void Init(string gameId, string gameToken, string gameVersion, string hostName)
		{
			Init(gameId, gameToken, gameVersion);
		}

		//	<summary>
		//	Init the specified gameId, gameToken, gameVersion and onInitComplete.
		//	If standAlone is true - there won't be a need to call Login. Activities would start automatically.
		//	</summary>
		public static void Init(string gameId, string gameToken, string gameVersion, Action<bool> onInitComplete = null, bool standAlone = false)
		{
			GameID = gameId;
			GameToken = gameToken;
			GameVersion = gameVersion;

			// Each Init builds a fresh registry, dropping services from earlier calls.
			registry = new ServiceRegistry ();
			ServicesAssembler assembler = new ServicesAssembler(GameID, GameToken, GameVersion, registry);
			assembler.Assemble();

			// Without standAlone no control manager exists, so Login, Relogin and Logout throw
			// until one is made.
			if(standAlone)
			{
				scm = new ServicesControlManager();
				scm.Init(onInitComplete);
			}
			else
			{
				if(onInitComplete != null)
				{
					onInitComplete(true);
				}
			}
		}

		public static void Login(Action<bool> onLoginComplete)
		{
			// Throws if Init was called without standAlone.
			scm.Login(onLoginComplete);
		}

		public static void Relogin()
		{
			scm.Relogin();
		}

		public static void Logout()
		{
			scm.Logout();
		}

        //Dispose services
        public static void Dispose() {
            // The control manager is kept, so IsLoggedIn may still query the now null registry.
            if (registry != null) {
                registry.Dispose();
            }

            registry = null;
        }

		public static bool RegisterService(Type type, object service, bool overwriteExisting = false) {
			return registry.RegisterService(type, service, overwriteExisting);
        }

        public static T GetService<T>() {
            return registry.GetService<T>();
        }

		public static object GetServiceByType(Type type)
		{
			Type t = typeof(Services);
			var mInfo = t.GetMethod("GetService");
			var newMethod = mInfo.MakeGenericMethod(new Type[] { type });

			// Looks up the generic GetService by name, so renaming or overloading it breaks this.
			return newMethod.Invoke(null, null);
		}

        public static void RemoveService<T>() {
            registry.RemoveService<T>();
        }

		// kicks off any sequence based on the group and allows you to set a callback on finish (used for passport init and datacenter init)
		public static void StartSequence(string key, Action<bool> onCompleteCallback = null, params object[] extraArgs)
		{
			// Throws if Init has not run, since the registry is then null.
			GetService<ISequenceManager>().Start(key, onCompleteCallback, extraArgs);
		}
	}
}

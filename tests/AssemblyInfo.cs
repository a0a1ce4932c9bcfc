// The engine stand-in is one static world: tests run one at a time, and each run saves into a fresh data folder,
// not into the host's run/data.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class FreshDataFolder
{
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init()
	{
		UnityEngine.Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
	}
}

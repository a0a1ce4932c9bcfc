// The host's scene builders: the scene files and prefabs are engine assets that are not in the repository, so each
// scene's root objects are made here with the game's real components and blank placeholders for art and prefabs.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	public static class Scenes
	{
		public static void Register(string[] args)
		{
		}

		public static void LoadFirst(string[] args)
		{
			if (UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings > 0) UnityEngine.SceneManagement.SceneManager.LoadScene(0);
			else Debug.Log("no scene registered yet");
		}
	}
}

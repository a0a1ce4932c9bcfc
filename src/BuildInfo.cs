/*
 * Supplies a build revision string from a Resources asset, falling back to an in-memory instance
 * with revision "-" when the asset cannot be loaded.
 */
using UnityEngine;

public class BuildInfo : ScriptableObject {
	public string Revision;
	
    const string settingsAssetName = "BuildInfo";
    const string settingsPath = "Resources";
    const string settingsAssetExtension = ".asset";
	
    private static BuildInfo instance;
	
    public static BuildInfo Instance {
        get {
            if (instance == null) {
                // Loads by asset name only, which requires the asset to sit in a Resources folder.
                instance = Resources.Load(settingsAssetName) as BuildInfo;
                if (instance == null) {
                    instance = ScriptableObject.CreateInstance<BuildInfo>();
					instance.Revision = "-";
                }
            }
            return instance;
        }
    }
}

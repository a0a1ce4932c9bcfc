/*
 * Looks up sprites by key from two serialized lists, one per Category, through a static method
 * that reads the instance stored in Start. GetSpriteByKey therefore needs Start to have run first.
 */
using System.Linq;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
    #region Singleton

    private static SpriteManager instance;

    #endregion

    public enum Category
    {
        Generic,
        DynamicContentAsset
    }

    [System.Serializable]
    public class SpriteData
    {
        public string key;
        public Sprite sprite;
    }

    [SerializeField]
    private SpriteData[] sprites;
    [SerializeField]
    private SpriteData[] dynamicContentSprites;
    
    void Start()
    {
	    instance = this;
    }

	public static Sprite GetSpriteByKey(string key, Category cat = Category.Generic)
	{
		SpriteData found = null;
		switch (cat)
		{
			case Category.Generic:
				// The first entry with a matching key wins, and a missing key gives null.
				found = instance.sprites.FirstOrDefault(s => s.key == key);
				break;
			case Category.DynamicContentAsset:
				found = instance.dynamicContentSprites.FirstOrDefault(s => s.key == key);
				break;
		}
			
		if (found == null) return null;
		return found.sprite;
	}
}

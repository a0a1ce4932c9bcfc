/*
 * Looks up a set of nine sprites by key and copies them onto a Sprite9Slice target, both into its
 * sps array and onto the SpriteRenderers of its first nine children, then calls Commit.
 */
using UnityEngine;
using System.Linq;

public class SwitchSprite9SliceButton : MonoBehaviour {

    [SerializeField]
    SpriteData[] data;

    [SerializeField]
    Sprite9Slice target;

    public void UpdateSprite(string selectedKey)
    {
        SpriteData s = null;
        // An unknown key matches nothing and leaves the target unchanged; a matching entry's spr
        // needs at least nine sprites, in child order.
        s = data.FirstOrDefault(m => m.key == selectedKey);

        if (s != null)
        {
            for (int i = 0; i < 9; i++)
            {
                target.sps[i] = s.spr[i];
                target.transform.GetChild(i).GetComponent<SpriteRenderer>().sprite = s.spr[i];
            }
            target.Commit();
        }
    }

    [System.Serializable]
    public class SpriteData
    {
        public string key;
        public Sprite[] spr;
    }
}

/*
 * Represents one world card. SetupPrefab caches the child Animator and fills the name and picture
 * from index i, keeping a placeholder name when none is set. Selected and Disable drive that
 * Animator, so SetupPrefab must run before either of them.
 */
using UnityEngine;

public class WorldTransitionSlot : MonoBehaviour
{
    public TextMesh Text;
    public SpriteRenderer Picture;
    public string[] MapName;
    public Sprite[] MapPicture;
    public int MapNumber;

    private Animator anim;

    private void Start()
    {
    }

    public void SetupPrefab(int i)
    {
        anim = transform.Find("Anim").GetComponent<Animator>();
        MapNumber = i + 1;
        Text.text = "I need a name";

        if (!string.IsNullOrEmpty(MapName[i]))
        {
            Text.text = MapName[i];
        }

        // Swaps the picture only when a sprite is assigned for this index.
        if (MapPicture[i])
        {
            Picture.sprite = MapPicture[i];
        }
    }

    public void Selected(bool b=true)
    {
       anim.SetBool("isSelected", b);
    }

    public void Disable()
    {
       anim.SetTrigger("Disabled");
    }
}

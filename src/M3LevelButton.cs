/*
 * A level-select button that shows earned stars, a high-score mark and a locked state; locking
 * also turns off its click handling.
 */
using UnityEngine;

public class M3LevelButton : M3Button
{
    [SerializeField]
    Transform StarGrp;
    [SerializeField]
    Transform HighScoreMark;

	public void SetStar(int star)
	{
		for(int i=0; i<StarGrp.childCount; i++)
		{
			GameObject _go = StarGrp.GetChild(i).gameObject;
			// Each star child must be named with an integer; with star 2, children named 1 and 2
			// show and 3 hides.
			int number = int.Parse(_go.name);
			
			bool show = (number<=star);
			
			_go.SetActive(show);
		}
	}

    public void SetThrophy(bool value)
    {
        HighScoreMark.gameObject.SetActive(value);
    }

    public void SetEnable(bool value)
    {
        anim.SetBool("IsLocked", !value);

        isDisabled = !value;
    }
}

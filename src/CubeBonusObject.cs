/*
 * Binds a scene Transform that displays a "+N" bonus amount and caches its TextMesh and TextCtrl
 * components. Colour, position and transition lookups all use that cached object and quietly do
 * nothing when it is missing.
 */
using UnityEngine;

public class CubeBonusObject
{
    private Transform sceneObj;

    private TextMesh textColor;
    private TextCtrl textCtrl;

    public CubeBonusObject(Transform bonusObjecTransform, int bonusValue)
    {
        SceneObject = bonusObjecTransform;
        BonusValue = bonusValue;

        // textCtrl is filled by the SceneObject setter just above, so a bonus of 5 shows "+5" when
        // the object has a TextCtrl.
        if (textCtrl != null)
        {
            textCtrl.Text = "+" + bonusValue;
        }
    }

    /// <summary>
    /// Assigning a transform also refreshes both cached text components.
    /// </summary>
    public Transform SceneObject
    {
        get { return sceneObj; }
        set
        {
            sceneObj = value;
            textColor = sceneObj.GetComponent<TextMesh>();
            textCtrl = sceneObj.GetComponent<TextCtrl>();
        }
    }

    public Vector3 PositionInScene
    {
        get
        {
            if (sceneObj != null)
            {
                return sceneObj.position;
            }
            // (-1, -1, -1) is returned in place of a position when no scene object is bound.
            return new Vector3(-1, -1, -1);
        }
        set
        {
            if (sceneObj != null)
            {
                sceneObj.position = value;
            }
        }
    }

    public int BonusValue { get; private set; }

    public void SetUpColor(Color newColor)
    {
        if (textColor == null)
        {
            return;
        }

        textColor.color = newColor;
    }

    public Transition GetTransition()
    {
        if (SceneObject == null)
        {
            return null;
        }
        return SceneObject.GetComponent<Transition>();
    }
}

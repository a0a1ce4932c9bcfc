/*
 * Scene that initializes each test popup with an empty string on start and forwards every input to
 * all popups as a camera ray.
 */
using UnityEngine;

public class TestScene : BaseScene
{
    public BasePopup[] TestPopups;
    
    public override void Start()
    {
        base.Start ();
        
        foreach (var test in TestPopups)
            test.Init(string.Empty);
    }
    
    public override bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition, int fingerId)
    {
        // Needs a Camera on this GameObject. The screen position is cast at depth 0, and every
        // popup receives the same ray.
        var ray = GetComponent<Camera>().ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));
        foreach (var test in TestPopups)
            test.ProcessInput(pressed, hold, released, ray);
        
        // Always returns false, whatever the popups do with the input.
        return false;
    }
    
    public override void Update()
    {
        ProcessInput();
    }
}

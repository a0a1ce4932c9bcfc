/*
 * A concrete screen type that adds nothing to the base screen behavior.
 */
using UnityEngine;

public class UIScreenDefault : BaseUIScreenManager.UIScreen
{
	
}

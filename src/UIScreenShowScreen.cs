/*
 * Shows the inspector-named screen through the shared screen manager when Show is called.
 */
using UnityEngine;

public class UIScreenShowScreen : MonoBehaviour
{
	[SerializeField]
	private string screenName = "Screen Name Here";
	public void Show()
	{
		BaseUIScreenManager.Instance.Show(screenName);
	}
}

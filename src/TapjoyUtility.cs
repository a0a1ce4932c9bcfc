using UnityEngine;

using Ibxs.TPJ;

using Soomla.Store;


/// <summary>
/// Carries no members.
/// </summary>
public class TapjoyUtility : MonoBehaviour
{
}

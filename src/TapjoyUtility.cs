using UnityEngine;

using Ibxs.TPJ;
using PPLSDK;

using Soomla.Store;


/// <summary>
/// Carries no members.
/// </summary>
public class TapjoyUtility : MonoBehaviour
{
}

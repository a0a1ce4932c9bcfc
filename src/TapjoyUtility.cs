/*
 * An empty MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;


using Soomla.Store;


public class TapjoyUtility : MonoBehaviour
{
}

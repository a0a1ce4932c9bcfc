/*
 * Empty MonoBehaviour host that lets PPLSDK run coroutines across scenes.
 */
using UnityEngine;

public class SDKEngine : MonoBehaviour
{

}

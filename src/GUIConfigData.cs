/*
 * Declares GUIConfigData as an empty class with no fields or methods.
 */
using JsonFx.Json;
using UnityEngine;

public class GUIConfigData
{
}

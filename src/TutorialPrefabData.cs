/*
 * Placement data for a tutorial prefab; the live Transform is excluded from XML.
 */
using UnityEngine;
using System.Xml.Serialization;

public class TutorialPrefabData
{
    public string Name = string.Empty;
    public Vector3 Position;
    public TutorialPrefabPositionType PositionType;

    [XmlIgnore]
    public Transform PrefabObject;

    public TutorialPrefabData(){}
}

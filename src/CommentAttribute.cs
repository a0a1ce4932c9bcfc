/*
 * Declares three empty marker attributes deriving from Unity's PropertyAttribute.
 */
using UnityEngine;

public class FilterAttribute : PropertyAttribute { }
public class FolderAttribute : PropertyAttribute { }
public class InformationAttribute : PropertyAttribute { }

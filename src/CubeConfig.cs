/*
 * Holds one cube type's settings for System.Xml.Serialization: Name is read from an XML attribute,
 * and the other fields, including the MainStateList of states, from child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class CubeConfig
{
	[XmlAttribute]
	public string Name;

	public bool IsMovable;

	public bool IsDesCombine;

	public bool IsDesCombineRd;

	public bool IsDesBlast;

	public bool IsDesBlastRd;

	public bool IsBlockBlast;

	public bool IsEmitBlastRd;

	public int CombineScore;

	public int BlastScore;

	public int ThresholdOffsetForPickup;

	public string TileLayer;

	public string DestroySwap;

	public List<ObjectState> MainStateList;

	/// <summary>
	/// XML serialization needs this parameterless constructor.
	/// </summary>
	public CubeConfig()
	{
	}
}

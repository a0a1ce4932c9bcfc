/*
 * Root object holding the cube configuration list read from XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class CubesConfigData
{
	public List<CubeConfig> cubesConfig;

	public CubesConfigData()
	{
	}
}

// Stand-in for the community JPGEncoder script (a JPEG encoder for Texture2D); hands on to StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

public class JPGEncoder
{
	readonly byte[] bytes;

	/// <summary>Encodes the texture's pixels at once, with quality 1-100.</summary>
	public JPGEncoder(Texture2D texture, float quality)
	{
		var stream = new MemoryStream();
		new ImageWriter().WriteJpg(texture.rgba, texture.width, texture.height, ColorComponents.RedGreenBlueAlpha, stream, (int)quality);
		bytes = stream.ToArray();
	}

	public bool isDone { get { return true; } }
	public byte[] GetBytes() { return bytes; }
}

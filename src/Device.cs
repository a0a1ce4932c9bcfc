/*
 * Sorts the screen's height-to-width ratio into an ASPECT_RATIO when Init runs and offers static
 * screen constants; aspectRatio keeps its default value, RATIO4_3, until Init is called.
 */
using UnityEngine;

public enum ASPECT_RATIO
{
	RATIO4_3,
	RATIO3_2,
	RATIO16_9,
	RATIO10_7,
	RATIO16_10,
	RATIO5_3,
	MAX
}

public class Device
{
	public static int BASE_PPI = 326;

	public static float SCREEN_INCH_WIDE_IPHONE = 1.96319f;

	public static float SCREEN_INCH_WIDE_IPAD = 5.818181f;

	public static int PPI_IPHONE = 163;

	public static int PPI_IPHONE4 = 326;

	public static int PPI_IPAD = 132;

	public static int PPI_IPAD3 = 264;

	public static ASPECT_RATIO aspectRatio;

	public static void Init()
	{
		float heightOverWidth = (float)Screen.height / (float)Screen.width;
		UnityEngine.Debug.LogWarning("Screen DPI:" + Screen.dpi);
		// Each target ratio is matched within 0.01, tested in this order; a portrait 640x960
		// screen gives 1.5 and so RATIO3_2, while any landscape screen (ratio below 1) or
		// unmatched ratio falls to RATIO4_3.
		if (Mathf.Abs(heightOverWidth - 1.5f) < 0.01f)
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO3_2;
		}
		else if (Mathf.Abs(heightOverWidth - 1.775f) < 0.01f)
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO16_9;
		}
		else if (Mathf.Abs(heightOverWidth - 1.706f) < 0.01f)
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO10_7;
		}
		else if (Mathf.Abs(heightOverWidth - 1.6f) < 0.01f)
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO16_10;
		}
		else if (Mathf.Abs(heightOverWidth - 1.666f) < 0.01f)
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO5_3;
		}
		else
		{
			Device.aspectRatio = ASPECT_RATIO.RATIO4_3;
		}
		Utils.LogWarning(Device.aspectRatio.ToString());
	}

	/// <summary>
	/// Returns PPI_IPAD whatever the device.
	/// </summary>
	public static int screenPPI
	{
		get
		{
			return Device.PPI_IPAD;
		}
	}

	public static float screenInchWide
	{
		get
		{
			// Only widths 320 and 640 map to SCREEN_INCH_WIDE_IPHONE; every other width gets
			// SCREEN_INCH_WIDE_IPAD.
			switch (Screen.width)
			{
			case 320:
			case 640:
				return Device.SCREEN_INCH_WIDE_IPHONE;
			default:
				return Device.SCREEN_INCH_WIDE_IPAD;
			}
		}
	}
}

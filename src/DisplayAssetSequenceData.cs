/*
 * One XML-loaded rule naming an asset and its parent, the level at which the asset is shown, and
 * the asset kind, which decides how it is shown or hidden.
 */
using UnityEngine;

public class DisplayAssetSequenceData
{

    public enum AssetType
    {
        HeartBar = 0 ,
        FacebookBar,
        Button,
        HeartBarPanel,
        CloseButton,
        GUI,
        QuiteButtonInPause
            
    }

	public int ShowAssetAtLevel;
	public string AssetName;
    public string AssetParentName;
    public AssetType TypeOfAsset;

}

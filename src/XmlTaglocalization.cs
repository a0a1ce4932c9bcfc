using System;

public static class XmlTaglocalization
{
    /// <summary>
    /// Replaces the XML tag with the in-game text if all the requirements are existing
    /// </summary>
    public static string GetLocalizationTextFromTag(string tagName)
    {
        // Stays empty when Localization.res is null or no field is found, so a missing tag turns
        // into an empty string.
        string returnText = string.Empty;
        // Remove [ and ] from the tag name
        tagName = tagName.Replace("[", string.Empty).Replace("]", string.Empty);

        if (Localization.res != null)
        {
            try
            {
                //using reflection to get the text
                returnText = Localization.res.GetType().GetField(tagName).GetValue(Localization.res).ToString();

            }
            catch
            {
                UnityEngine.Debug.Log("Cannot Find variable:[" + tagName + "] in Localization");
            }
        }

        return returnText;
    }
}

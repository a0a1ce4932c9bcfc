/*
 * Controls a Unity TextMesh with an optional drop shadow, localization and layout limits. Start
 * fills the text from a localization key, formatting it with parameters when they are given, and
 * applies the localized font and size multiplier. The Text setter trims to MaxChar, turns literal
 * \n into line breaks, wraps to Width, cuts to MaxLine lines and copies the result, with its <…>
 * tags removed, to the shadow. In the editor, Update creates or removes a child named DropShadow
 * to match HasDropShadow.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(TextMesh))]
public class TextCtrl : MonoBehaviour {
	private TextMesh mainText;
	private TextMesh dropShadow;
	public Color DropShadowColor = new Vector4(0f,0f,0f,0.5f);
	public int MaxChar = -1;
	public bool HasDropShadow;
	public bool ReplaceFont = true;
	
	private float fontSizeMultiplier = 1f;
	/// <summary>
	/// The character size captured on the first Init; each font update scales this stored value, so
	/// repeated updates do not compound.
	/// </summary>
	private float baseCharSize = -1f;

	public string LocalizationKey = string.Empty;
	public string[] LocalizationKeyParams;
	
	/// <summary>
	/// An off-screen TextMesh shared by all instances and used to measure single characters.
	/// </summary>
	private static TextMesh checker;

	public float Width = 0f;
	public int MaxLine = -1;
    
	private void Init() {
		mainText = GetComponent<TextMesh>();
		
		Transform ds = transform.Find("DropShadow");
		dropShadow = null;
		if (ds)
			dropShadow = ds.GetComponent<TextMesh>();

        if (baseCharSize < 0f)
            baseCharSize = mainText.characterSize;
	}
	
	// Use this for initialization
	void Start () {
		Init();
		
		if (!string.IsNullOrEmpty(LocalizationKey) && mainText != null) {
            if (LocalizationKeyParams != null && LocalizationKeyParams.Length > 0)
                this.Text = string.Format(Localization.T(LocalizationKey), LocalizationKeyParams);
            else
                this.Text = Localization.T(LocalizationKey);
        }
        UpdateFontType();
    }
	
	// Update is called once per frame
	void Update () {
		if (!Application.isPlaying){
			// Check DropShadow //
			if (HasDropShadow){
				if (!dropShadow){
					// The shadow is a copy of this text, offset 2 right, 2 down and 1 back, with
					// its copied TextCtrl removed so it does not spawn its own shadow.
					dropShadow = (TextMesh)Instantiate(mainText,mainText.transform.position,Quaternion.identity);
					dropShadow.name = "DropShadow";
					dropShadow.transform.parent = mainText.transform;
					dropShadow.transform.Translate(2f,-2f,1f);
					dropShadow.transform.localScale = Vector3.one;
					dropShadow.color = DropShadowColor;
					
					TextCtrl val = dropShadow.transform.GetComponent<TextCtrl>();
					DestroyImmediate(val);
				}
			}else{
				if (dropShadow){
					DestroyImmediate(dropShadow.gameObject);
				}
			}
			
		}
	}

	public void UpdateFontType() {
		Init();
		if (ReplaceFont && Localization.font)
		{
			// The font, multiplier and materials change only when the font differs, so
			// fontSizeMultiplier otherwise keeps its last value.
			if (mainText.font != Localization.font)
			{
				mainText.font = Localization.font;
				fontSizeMultiplier = Localization.fontSizeMultiplier;
				mainText.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { Localization.font.material };
				if (dropShadow)
				{
					dropShadow.font = Localization.font;
					dropShadow.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { Localization.font.material };
				}
			}
		}
		// Example: a base size of 0.1 with a multiplier of 1.2 gives 0.12.
		mainText.characterSize = this.baseCharSize * fontSizeMultiplier;
		if (dropShadow)
		{
			dropShadow.characterSize = this.baseCharSize * fontSizeMultiplier;
		}
	}
	
	public void SetFontSize(float fontSize){
	}	
	
	public void SetColor(Color mainColor){
		mainText.color = mainColor;
	}
	
	public void SetDropShadowColor(Color dsColor){
		if (dropShadow != null){
			dropShadow.color = dsColor;
		}
	}
	
	public string Text
	{
		get {return mainText.text;}
		set {
            if (!mainText)
                Init();
			if (MaxChar > 0 && value.Length > MaxChar){
				value = value.Substring(0,MaxChar);
			}

            // Replaces the two-character sequence backslash-n with a real line break.
            value = value.Replace("\\n","\n");
			mainText.text = value;
			
			if (Width > 0f){
				// Width is in unscaled units and is multiplied by APP_SCALE to match the measuring
				// TextMesh's scale.
				FitToWidth(Width * Main.APP_SCALE);
			}
			if (MaxLine > 0){
				SetMaxLine(MaxLine);	
			}
			
			if (dropShadow){
				// The shadow gets the wrapped text with its markup tags stripped.
				dropShadow.text = RemoveTag(mainText.text);
			}
		}
	}

    private void SetMaxLine(int max)
    {
        string[] lines = mainText.text.Split('\n');
        // Keeps only the first lines: five lines with a MaxLine of 3 become the first three,
        // joined by line breaks.
        if (lines.Length <= MaxLine)
            return;

        mainText.text = string.Empty;
        for (int i = 0; i < max; i++)
        {
            mainText.text += lines[i];
            if (i + 1 < max)
                mainText.text += '\n';
        }
    }

	/// <summary>
	/// Drops everything from each &lt; through the next &gt;, so 'a&lt;b&gt;c' becomes 'ac'; an
	/// unclosed &lt; drops the rest of the string.
	/// </summary>
	private string RemoveTag(string str){
		string result = string.Empty;
		bool isIn = false;
		for (int i = 0; i < str.Length; i++) {
			if (isIn){
				if (str[i] == '>'){
					isIn = false;
				}
			}else{
				if (str[i] == '<'){
					isIn = true;
				}else{
					result += str[i];
				}
			}
		}
		
		return result;
	}
	
	public void FitToWidth(float wantedWidth)
	{
		string oldText = mainText.text;
		mainText.text = string.Empty;
		
		string[] strs = oldText.Split('\n');
		string res = string.Empty;
		
		for (int i = 0; i < strs.Length; i++) {
			res += wrapLine(strs[i], wantedWidth, mainText);
			if (i + 1 < strs.Length)
				res += '\n';
		}
		
		mainText.text = res;
	}
		
	private static string wrapLine(string s, float w, TextMesh target){
        if (!checker)
        {
			GameObject a = new GameObject("TextChecker");
			a.transform.position = Vector3.one * -1000;
			checker = a.AddComponent<TextMesh>();
            checker.transform.localScale = Vector3.one * Main.APP_SCALE;
		}
		
		checker.font = target.font;
		checker.characterSize = target.characterSize;
		checker.fontSize = target.fontSize;

		if(w==0 | s.Length <= 0)
			return(s);

		char[] chars = s.ToCharArray();
		
		char c;
		
		float charWidth = 0f;
		float lineWidth = 0f;
		float totalWidth = 0f;
		string tempLine = string.Empty;
		string result = string.Empty;
		
		Dictionary<char,float> storedWidth = new Dictionary<char, float>();
		
		for(int i = 0; i < chars.Length ; i++){
			c = chars[i];
			
			// Store Width //
			if (storedWidth.ContainsKey(c)){
				charWidth = (float)storedWidth[c];
			}else{
				checker.text = string.Empty + c;
				charWidth = checker.GetComponent<Renderer>().bounds.size.x;
				
				storedWidth.Add(c,charWidth);
			}
			
			// At each space or at the final character, the word gathered so far is committed. It
			// is appended if the running width plus the word stays under w; otherwise its leading
			// space becomes a line break and the width restarts from the word.
			if (c == ' ' || i == chars.Length-1){
				if (c != ' '){
					tempLine += ((char)c).ToString();
					lineWidth += charWidth;
				}
				if ((totalWidth + lineWidth) < w){
					// Appending to result //
					totalWidth += lineWidth;
					result += tempLine;
				}else{
					// Appending to result after next line //
					totalWidth = lineWidth;
					result += tempLine.Replace(" ","\n");
				}
				
				tempLine = string.Empty;
				lineWidth = 0f;
				
			}
			           
			tempLine += ((char)c).ToString();
			lineWidth += charWidth;
		}
		
		return result;
	}
}

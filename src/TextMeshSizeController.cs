/*
 * Scales a TextMesh horizontally by its text length, checking each frame and applying a new scale
 * only when the length changes.
 */
using UnityEngine;

public class TextMeshSizeController : MonoBehaviour 
{
    public float[] TextScales;
    private TextMesh _textMesh;
    private int _digitCount; 
    
	void Start () 
    {
        _textMesh = GetComponent<TextMesh>();
        _digitCount = _textMesh.text.Length;
        SetScale(_digitCount);
	}
	
	void Update () 
    { 
        if(_digitCount == _textMesh.text.Length) return;
        
        _digitCount = _textMesh.text.Length;
        SetScale(_digitCount);
	}
    
    private void SetScale(int dc)
    {
        // The length is clamped to the last index: with 4 scales, text of length 7 uses
        // TextScales[3]. The y scale is always TextScales[0], z becomes 0 through the Vector2
        // conversion, and an empty TextScales array throws.
        dc = Mathf.Min(TextScales.Length-1,dc);
        _textMesh.gameObject.transform.localScale = new Vector2(TextScales[dc],TextScales[0]);
    }
}

/*
 * Animates one property of a GameObject over time and can chain to other nodes when it finishes.
 * ParseXmlNode is called once per XML child element to fill the settings, then Init captures the
 * object's current value as the start and links "goto"/"resetLoop" tags to nodes in the shared
 * list. Each frame Update turns the caller's timer into a progress ratio, eases from start to
 * target, and at the end snaps to target and runs GotoTargetNode. That call restarts the linked
 * nodes at the current timer, counts down their loops, or destroys the object. The bool that
 * Update returns tells the caller whether to keep the node.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TransitionNode
{
		public string tag;
		/// <summary>
		/// One entry per "goto" or "resetLoop" element, in XML order; GotoTargetNode walks them in
		/// that order.
		/// </summary>
		public List<TargetNode> targetNodes;
  
    public TRANS_TYPE type;
    /// <summary>
    /// Absolute end value; for POSITION, GLOBAL_POSITION, SCALE, ROTATION and COLOR a non-zero
    /// offset replaces it with start plus offset in Init.
    /// </summary>
    public Vector4 target;
    public Vector4 offset;
		public float startTime;
    public float duration;
    public bool appScale;

		public bool active;
		
		public string textFormat;
		
		/// <summary>
		/// Easing for the x component of position, rotation and scale; position and scale take z
		/// straight from target, so only rotation uses EaseSRTZ.
		/// </summary>
		public MathUtils.EaseEquation EaseSRTX = new MathUtils.EaseEquation(MathUtils.EaseInOutQuad);
		public MathUtils.EaseEquation EaseSRTY = new MathUtils.EaseEquation(MathUtils.EaseInOutQuad);
		public MathUtils.EaseEquation EaseSRTZ = new MathUtils.EaseEquation(MathUtils.EaseInOutQuad);

    /// <summary>
    /// Becomes true the first time the node reaches its end; together with active it keeps the
    /// end-of-transition work from repeating on later frames.
    /// </summary>
    private bool _everActive = false;
		
		public bool debug = false;

    /// <summary>
    /// Value captured in Init or Reset; only x is used by NUMBER and NUMBER_TEXTCTRL.
    /// </summary>
    private Vector4 _start;
    private tk2dBaseSprite _sprite;
    private tk2dAnimatedSprite _animSprite;
    private tk2dTextMesh _textSprite;
    private TextCtrl _textMeshSprite;
    private SpriteRenderer _spriteRenderer;
    private Transform _owner;
    private Transform _targetParent;
    private bool _destroy;
    private string _XMLFile;

    /// <summary>
    /// The element name picks the field to set. For "target", type must already hold PARENT when
    /// the element is read, so "type" has to come before "target" in the XML. Otherwise the text is
    /// parsed as a vector.
    /// </summary>
    public void ParseXmlNode(XmlNode xmlNode, string XMLFile)
    {
        switch (xmlNode.Name)
        {
            case "type":
                type = (TRANS_TYPE)System.Enum.Parse(typeof(TRANS_TYPE), xmlNode.InnerText, true);
                break;
            case "target":                
                if (type == TRANS_TYPE.PARENT)
                {
                    // The literal text "null" detaches the object from its parent. Any other name
                    // is looked up with GameObject.Find when the XML is parsed, so that object
                    // must already exist at that point.
                    if (xmlNode.InnerText == "null")
                    {                        
                        _targetParent = null;
                    }
                    else
                    {
                        GameObject parentObj = GameObject.Find(xmlNode.InnerText);
                        _targetParent = parentObj != null ? parentObj.transform : null;
                        if (_targetParent == null)
                        {
                            Utils.LogError("Target parent not found:" + xmlNode.InnerText + ": " + XMLFile);
                        }
                    }
                    
                }
                else
                {
                    target = MathUtils.ParseVector4(xmlNode.InnerText);
                }
                break;
            case "offset":
                offset = MathUtils.ParseVector4(xmlNode.InnerText);
                break;
            case "startTime":
                // InvariantCulture makes "0.5" parse the same on every device locale.
                startTime = float.Parse(xmlNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "duration":
                duration = float.Parse(xmlNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "appScale":
                appScale = bool.Parse(xmlNode.InnerText);
                break;
            case "goto":
            case "resetLoop":
            	if (targetNodes == null)
            	{
            		targetNodes = new List<TargetNode>();
            	}
            	
            	TargetNode node = new TargetNode();
            	node.tag = xmlNode.InnerText;
            	if (xmlNode.Name == "goto")
            	{
            		// The optional loop attribute sets both the remaining count and the value that
            		// ResetLoop restores. For example, loop="3" gives loop = loopCount = 3.
            		XmlNode countNode = xmlNode.Attributes.GetNamedItem("loop");
            		if (countNode != null)
            		{
            			node.loop = node.loopCount = int.Parse(countNode.Value);
            		}
            	}
            	else
            	{
            		node.resetLoop = true;
            	}
            	
            	targetNodes.Add(node);
            	break;
            case "textFormat":
				textFormat = xmlNode.InnerText;
				break;	
			case "debug":
				debug = bool.Parse(xmlNode.InnerText);
				break;
			case "destroy":
				_destroy = bool.Parse(xmlNode.InnerText);
				break;	
				
			case "EaseSRTX":
				EaseSRTX = MathUtils.GetEaseEquationByName(xmlNode.InnerText);
				break;
				
			case "EaseSRTY":
				EaseSRTY = MathUtils.GetEaseEquationByName(xmlNode.InnerText);
				break;	
				
			case "EaseSRTZ":
				EaseSRTZ = MathUtils.GetEaseEquationByName(xmlNode.InnerText);
				break;		
				
			// XML comments are child nodes too, so they are skipped rather than reported as
			// unknown params.
			case "#comment":				
				break;	
			
						
            default:
            	Utils.LogError("Unsupported transition param:" + xmlNode.Name + ": " + XMLFile);
                break;
        }
    }
    
    /// <summary>
    /// Call Init after every ParseXmlNode call. The start value is read from the object now, and
    /// tags are resolved against nodes. If several nodes share a tag, the first match in the list
    /// wins. A tag with no match leaves that TargetNode's node unset, which GotoTargetNode logs
    /// when it reaches that entry.
    /// </summary>
    public void Init(GameObject obj, Transform owner, List<TransitionNode> nodes, string XMLFile)
    {
    	_everActive = false;
    	_owner = owner;            	            
        _XMLFile = XMLFile;
        // PARENT and NONE have nothing to capture, so they fall to default.
        switch (type)
        {
            case TRANS_TYPE.POSITION:
                InitPosition(obj);
                break;
            case TRANS_TYPE.ROTATION:
                InitRotation(obj);
                break;
            case TRANS_TYPE.SCALE:
                InitScale(obj);
                break;
            case TRANS_TYPE.COLOR:
                InitColor(obj);
                break;
            case TRANS_TYPE.NUMBER:
                InitNumber(obj);
                break;
            case TRANS_TYPE.GLOBAL_POSITION:
                InitGlobalPosition(obj);
                break;
            case TRANS_TYPE.NUMBER_TEXTCTRL:
                InitNumberTextCtrl(obj);
                break;
            
            default:break;
        }
        
        
        if (targetNodes != null && nodes != null)
        {
        	foreach (TargetNode nodeInfo in targetNodes)
        	{
        		foreach (TransitionNode node in nodes)
        		{
        			if (nodeInfo.tag == node.tag)
        			{
        				nodeInfo.node = node;
        				break;
        			}
        		}
        	}        	
        }
    }

 /// <summary>
 /// Copies only timing and offset settings; target, tag, easing, links and the destroy flag are not
 /// copied.
 /// </summary>
 public void Clone(TransitionNode source)
 {
 	type = source.type;
 	offset = source.offset;
 	startTime = source.startTime;
 	duration = source.duration;
 	appScale = source.appScale;
 	
 }   
    /// <summary>
    /// True only after the node has completed at least once and is not running now.
    /// </summary>
    public bool finished
    {
        get { return !active && _everActive; } 
    }

    #region Init Types

    void InitPosition(GameObject obj)
    {
        _start = obj.transform.localPosition;
        _InitAppScaleParams();
    }
    
    void InitGlobalPosition(GameObject obj)
    {
        _start = obj.transform.position;
        _InitAppScaleParams();
    }

    /// <summary>
    /// Rotation ignores appScale; with a zero offset the parsed target is used as an absolute
    /// angle.
    /// </summary>
    void InitRotation(GameObject obj)
    {
        _start = obj.transform.eulerAngles;
        if (offset != Vector4.zero)
        {
            target = _start + offset;
        }
    }

    void InitScale(GameObject obj)
    {
        _start = obj.transform.localScale;
        
        
        _InitAppScaleParams();
        
    }
    
    /// <summary>
    /// An offset takes priority over target. With start (10,4,0,0), offset (5,0,0,0), appScale on
    /// and APP_SCALE 2, offset becomes (10,0,0,0) and target becomes (20,4,0,0). Offset is
    /// multiplied in place, so it keeps the scaled value. If both offset and target are zero,
    /// target = start and the node does not move. Only x and y are scaled.
    /// </summary>
    void _InitAppScaleParams()
    {
    	if (offset != Vector4.zero)
        {        	
            if (appScale)
            {
                offset.x *= Main.APP_SCALE;
                offset.y *= Main.APP_SCALE;
            }            
            target = _start + offset;
        }
        else if (target != Vector4.zero)
        {
        	if (appScale)
            {
                target.x *= Main.APP_SCALE;
                target.y *= Main.APP_SCALE;
            }
        }
        else
        {
            target = _start;
        }
    }

    /// <summary>
    /// Checks components in a fixed order and keeps only the first one found. Each Update and Reset
    /// then writes to that same component.
    /// </summary>
    void InitColor(GameObject obj)
    {
        _sprite = obj.GetComponent<tk2dBaseSprite>();
        if (_sprite != null)
        {
            _start = _sprite.color;
        }
        else
        {
            _animSprite = obj.GetComponent<tk2dAnimatedSprite>();
            if (_animSprite != null)
            {
                _start = _animSprite.color;
            }
            else
            {
                _textSprite = obj.GetComponent<tk2dTextMesh>();

				if (_textSprite != null)
				{
					_start = _textSprite.color;
				}
				else
				{
					_spriteRenderer = obj.GetComponent<SpriteRenderer>();
					
					if (_spriteRenderer == null)
					{					
	                	Utils.LogError("COLOR node:" + tag + " has no valid sprite: " + _XMLFile);	                
						
					}
					else
					{
						_start = _spriteRenderer.color;
					}
				}
                
                
            }            
        }
        
        // Without an offset, the parsed target is used as an absolute RGBA colour.
        if (offset != Vector4.zero)
        {
            target = _start + offset;
        }                   
    }

    void InitNumber(GameObject obj)
    {
        _textSprite = obj.GetComponent<tk2dTextMesh>();
        if (_textSprite == null)
        {
            Utils.LogError("NUMBER node:" + tag + " has no valid sprite: " + _XMLFile);
            return;
        }
        // Commas are stripped because the update methods write the number with thousands
        // separators ("N0"). For example, "1,250" parses as 1250.
        int current = int.Parse(_textSprite.text.Replace(",", string.Empty));
        _start = new Vector4(current, 0, 0, 0);
    }
    
    void InitNumberTextCtrl(GameObject obj)
    {
        _textMeshSprite = obj.GetComponent<TextCtrl>();
        if (_textMeshSprite == null)
        {
            Utils.LogError("NUMBER node:" + tag + " has no valid sprite: " + _XMLFile);
            return;
        }
        int current = int.Parse(_textMeshSprite.Text.Replace(",", string.Empty));
        _start = new Vector4(current, 0, 0, 0);
    }

    #endregion

    #region Reset

    /// <summary>
    /// Called by another node's GotoTargetNode to restart this node from the object's current
    /// state, with newStartTime set to that caller's timer. The next transition then continues from
    /// where the previous one left off.
    /// </summary>
    public void Reset(GameObject obj, float newStartTime)
    {

        switch (type)
        {
            case TRANS_TYPE.POSITION:
                _start = obj.transform.localPosition;
                break;
            case TRANS_TYPE.ROTATION:
                _start = obj.transform.eulerAngles;
                break;
            case TRANS_TYPE.SCALE:
                _start = obj.transform.localScale;
                break;
            case TRANS_TYPE.COLOR:
                _start = _sprite != null ? _sprite.color : (_animSprite != null ? _animSprite.color : (_textSprite != null ? _textSprite.color : (_spriteRenderer != null ? _spriteRenderer.color : Color.white)));
                break;
            case TRANS_TYPE.NUMBER:
                // Only x is reloaded for the number types, so the target stays as it was set in
                // Init.
                _start.x = _textSprite != null ? float.Parse(_textSprite.text) : 0;
                break;
            case TRANS_TYPE.GLOBAL_POSITION:
                _start = obj.transform.position;
                break;
            case TRANS_TYPE.NUMBER_TEXTCTRL:
                _start.x = _textMeshSprite != null ? float.Parse(_textMeshSprite.Text.Replace(",", string.Empty)) : 0;
                break;
            default: break;
        }
        startTime = newStartTime;
        
        _everActive = false;
        if (debug) Utils.LogError("reset node:" + tag + " startTime:" + startTime.ToString(".00") + ": " + _XMLFile);
    }
    
    /// <summary>
    /// Restores every target's remaining loop count to the value parsed from its loop attribute, so
    /// a finished loop can run again.
    /// </summary>
    public void ResetLoop()
    {
    	if (targetNodes != null)
    		foreach (TargetNode t in targetNodes)
    		{
    			t.loop = t.loopCount;
    			if (debug) Utils.LogError("reset looped node:" + tag + " loop:" + t.loop + ": " + _XMLFile);
    		}
    }

    /// <summary>
    /// A startTime of -1 makes GotoTargetNode skip all linked targets, and UpdateParent keeps
    /// waiting.
    /// </summary>
    public void Stop()
    {
        startTime = -1f;        
    }

    #endregion

    #region Update
    
    

    /// <summary>
    /// Returns true while the node is running or is tagged. A false return means it is an untagged
    /// node that has finished, or a type with no update case.
    /// </summary>
    public bool Update(GameObject obj, float timer)
    {
        switch (type)
        {
            case TRANS_TYPE.POSITION:
                return UpdatePosition(obj, timer);
            case TRANS_TYPE.ROTATION:
                return UpdateRotation(obj, timer);
            case TRANS_TYPE.SCALE:
                return UpdateScale(obj, timer);
            case TRANS_TYPE.COLOR:
                return UpdateColor(obj, timer);
            case TRANS_TYPE.NUMBER:
                return UpdateNumber(obj, timer);
			case TRANS_TYPE.PARENT:
				return UpdateParent(obj,timer);
			case TRANS_TYPE.NONE:
				return UpdateEmpty(obj,timer);
			case TRANS_TYPE.GLOBAL_POSITION:
				return UpdateGlobalPosition(obj,timer);
			case TRANS_TYPE.NUMBER_TEXTCTRL:
				return UpdateNumberCtrl(obj,timer);
            default: return false;
        }
    }

    bool UpdatePosition(GameObject obj, float timer)
    {        
    	// A zero or negative duration gives progress 1, which jumps straight to the end branch. A
    	// timer before startTime gives a negative progress, which also takes the easing branch.
    	// With startTime 2, duration 4 and timer 3, progress is 0.25.
    	float progress = (duration > 0) ? (timer - startTime)/duration : 1;
		if (progress < 1f)
		{
			obj.transform.localPosition =
					new Vector3(EaseSRTX(_start.x, target.x, progress), EaseSRTY(_start.y, target.y, progress), target.z);
            if (debug) Utils.LogWarning("- update node:" + tag + " position:" + obj.transform.localPosition + " t:" + progress.ToString("0.00") + ": " + _XMLFile);
			active = true;
			return true;
		}
		else
		{
			// The end branch runs once per completion: either while the node was just running, or
			// on its very first call if the timer is already past the end. After that, active is
			// false and _everActive is true.
			if (active == true || !_everActive)
			{
				obj.transform.localPosition = target;
				GotoTargetNode(obj, timer);
			}

			// GotoTargetNode has just cleared active, so this returns whether the node has a tag.
			return _shouldWeKeepThisNode;
		}
    }
    
    bool UpdateGlobalPosition(GameObject obj, float timer)
    {       
        
    	// Same timing as UpdatePosition, but it writes world-space position instead of local
    	// position.
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			obj.transform.position =
					new Vector3(EaseSRTX(_start.x, target.x, progress), EaseSRTY(_start.y, target.y, progress), target.z);
            if (debug) Utils.LogWarning("- update node:" + tag + " position:" + obj.transform.localPosition + " t:" + progress.ToString("0.00") + ": " + _XMLFile);
			active = true;
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{
				obj.transform.position = target;
				GotoTargetNode(obj, timer);
			}

			return _shouldWeKeepThisNode;
		}
    }

    bool UpdateRotation(GameObject obj, float timer)
    {
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			obj.transform.eulerAngles =
					new Vector3(EaseSRTX(_start.x, target.x, progress), EaseSRTY(_start.y, target.y, progress), EaseSRTZ(_start.z, target.z, progress));
            if (debug) Utils.LogWarning("- update node:" + tag + " rotation:" + obj.transform.eulerAngles + " t:" + progress.ToString("0.00") + ": " + _XMLFile);
			active = true;
			return true;
		}
		else
		{

			if (active == true || !_everActive)
			{
				obj.transform.eulerAngles = target;
				GotoTargetNode(obj, timer);
			}

			return _shouldWeKeepThisNode;
		}
    }

    bool UpdateScale(GameObject obj, float timer)
    {
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		
		if (progress < 1f)
		{
			// Start components are made positive each frame, so a negative (mirrored) starting
			// scale eases from its magnitude.
			_start.x = Mathf.Abs(_start.x);
			_start.y = Mathf.Abs(_start.y);
			_start.z = Mathf.Abs(_start.z);
			obj.transform.localScale =
					new Vector3(EaseSRTX(_start.x, target.x, progress), EaseSRTY(_start.y, target.y, progress), target.z);			
            if (debug) Utils.LogWarning("- update node:" + tag + " scale:" + obj.transform.localScale + " t:" + progress.ToString("0.00") + ": " + _XMLFile);
			active = true;			
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{
				obj.transform.localScale = target;
				GotoTargetNode(obj, timer);
			}				
			
			return _shouldWeKeepThisNode;
		}
    }

    bool UpdateColor(GameObject obj, float timer)
    {        
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			// Vector4.Lerp clamps progress to 0..1, so a negative progress before startTime keeps
			// the start colour.
			Vector4 clr = Vector4.Lerp(_start, target, progress);
			if (_sprite != null)
			{
				_sprite.color = clr;
			}
			else if (_animSprite != null)
			{
				_animSprite.color = clr;
			}
			else if (_textSprite != null)
			{
				// A tk2dTextMesh needs Commit before a colour change takes effect on its mesh.
				_textSprite.color = clr; _textSprite.Commit();
			}
			else if (_spriteRenderer)
			{
				_spriteRenderer.color = clr;
			}
            if (debug) Utils.LogWarning("- update node:" + tag + " color:" + clr + " t:" + progress.ToString("0.00") + ": " + _XMLFile);
			active = true;			
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{
				if (_sprite != null)
				{
					_sprite.color = target;
				}
				else if (_animSprite != null)
				{
					_animSprite.color = target;
				}
				else if (_textSprite != null)
				{
					_textSprite.color = target; _textSprite.Commit();
				}
				else if (_spriteRenderer)
				{
					_spriteRenderer.color = target;
				}

				GotoTargetNode(obj, timer);
			}
			return _shouldWeKeepThisNode;
		}
    }

    bool UpdateNumber(GameObject obj, float timer)
    {
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			// Mathf.Lerp clamps, and the cast truncates toward zero. From 0 to 1000 at progress
			// 0.5 this gives 500.
			int num = (int) (Mathf.Lerp(_start.x, target.x, progress));
			// Parses the displayed text and rewrites it only when the integer changed, so Commit
			// is skipped on frames where the number stays the same.
			if (_textSprite != null && int.Parse(_textSprite.text.Replace(",", string.Empty)) != num)
			{
				_textSprite.text = num.ToString("N0"); _textSprite.Commit();
			}
			
			active = true;			
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{
				if (_textSprite != null)
				{
					// The final value is written from target.x so the display ends exactly on the
					// target, whatever the last eased frame showed.
					_textSprite.text = target.x.ToString("N0"); _textSprite.Commit();
				}

				GotoTargetNode(obj, timer);
			}
			return _shouldWeKeepThisNode;
		}
    }
    
     bool UpdateNumberCtrl(GameObject obj, float timer)
    {
    	float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			int num = (int) (Mathf.Lerp(_start.x, target.x, progress));
			if (_textMeshSprite != null && int.Parse(_textMeshSprite.Text.Replace(",", string.Empty)) != num)
			{
				_textMeshSprite.Text = num.ToString("N0");
			}
			
			active = true;			
			return true;
		}
		else
		{
			if (active == true || !_everActive )
			{
				if (_textMeshSprite != null)
				{
					_textMeshSprite.Text = target.x.ToString("N0");
				}

				GotoTargetNode(obj, timer);
			}
			return _shouldWeKeepThisNode;
		}
    }
	
	/// <summary>
	/// No easing: the parent is switched once, when the timer reaches startTime. A negative
	/// startTime keeps the node waiting.
	/// </summary>
	bool UpdateParent(GameObject obj, float timer)
	{
		if (startTime < 0f || timer < startTime)
		{
			active = true;
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{				
				obj.transform.parent = _targetParent;
				GotoTargetNode(obj, timer);
			}

			return _shouldWeKeepThisNode;
		}
	}
	
	
	/// <summary>
	/// NONE changes nothing and only waits for duration to pass, so it can act as a delay before
	/// its goto targets.
	/// </summary>
	bool UpdateEmpty(GameObject obj, float timer)
	{
		float progress = (duration > 0) ? (timer - startTime) / duration : 1;
		if (progress < 1f)
		{
			
			active = true;
			
			return true;
		}
		else
		{
			if (active == true || !_everActive)
			{

				GotoTargetNode(obj, timer);
			}

			return _shouldWeKeepThisNode;
		}
	}

    #endregion

    bool isNodeTagged
    	{
    		// Only the empty string counts as untagged, so a null tag also counts as tagged.
    		get { return tag != string.Empty; }
    	}
    
    bool _shouldWeKeepThisNode
    	{
    		// Tagged nodes are kept after finishing so that other nodes can still Reset them
    		// through goto.
    		get { return active || isNodeTagged; }    		
    	}
    
    /// <summary>
    /// A destroy node returns right away, without following any targets. It destroys the owner's
    /// GameObject if an owner was given, or else the animated object.
    /// </summary>
    void GotoTargetNode(GameObject obj, float timer)
    {
    	if (_destroy) 
		{
			GameObject.Destroy(_owner != null? _owner.gameObject : obj);
			return;
		}
    	
    	active = false;
    	_everActive = true;
		if (targetNodes != null && startTime > -1f)
		{			
			foreach (TargetNode	tgt in targetNodes)
			{							
				// A looped target whose count has reached zero is skipped, so control passes on to
				// later entries.
				if (tgt.loopCount > 0 && tgt.loop == 0) continue;
				if (tgt.node == null)
				{
					Utils.LogError("target node invalid:" + tgt.tag + ": " + _XMLFile);
					continue;
				}
				
				// A resetLoop entry only refills that node's loop counts; it does not restart the
				// node.
				if (tgt.resetLoop)
				{
					if (tgt.node.debug) Utils.LogError("reset node:" + tgt.node.tag + ": " + _XMLFile);
					tgt.node.ResetLoop();
					continue;
				}

				if (tgt.node.debug) Utils.LogError("goto node:" + tgt.node.tag + ": " + _XMLFile);
				tgt.node.Reset(obj, timer);
				
				// A looped goto consumes one count and stops the walk. With "goto A loop=2"
				// followed by "goto B", the first two completions restart A (loop 2→1→0), and the
				// third skips A and restarts B.
				if (tgt.loopCount > 0)
				{
					if (tgt.node.debug) Utils.LogError("loop node:" + tgt.node.tag + " count:" + tgt.loop + ": " + _XMLFile);
					tgt.loop--;			
					break;
				}
				
			}  				
		}
    }
}

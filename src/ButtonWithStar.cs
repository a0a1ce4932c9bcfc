/*
 * Styles a level node on the map from its level data: updateNodeSprite picks a colour sprite by
 * objective, with special layouts for the coming-soon node, gate levels and boss levels, and
 * setButtonDisable swaps in grey or disabled art while the node is locked. nodeSprite carries the
 * colour chosen by updateNodeSprite over to setButtonDisable, so that order matters when
 * re-enabling. Boss nodes also get their own reveal animation.
 */
using UnityEngine;

public class ButtonWithStar : BaseButtonWithStar
{
	[HideInInspector]
	public Animator BoosterChestAnim;
	
	/// <summary>
	/// Default colour, and what re-enabling restores if updateNodeSprite hasn't run.
	/// </summary>
	string nodeSprite = "lightblue";

	public void SetRibbonShown(bool value)
	{
		Transform ribbon = this.transform.Find ("Anim/Ribbon");
		if (ribbon != null) {
			ribbon.gameObject.SetActive (value);
		}
	}

	protected override void updateNodeSprite(int id)
	{
		nodeSprite = "lightblue";

		// The coming-soon node hides its sprite, number and top frame and uses the last-node
		// frame.
		if (id == LevelDataManager.ComingSoonNodeId)
		{
			transform.Find("Anim/Sprite").gameObject.SetActive(false);
			transform.Find("Anim/Sprite/Text").gameObject.SetActive(false);
			transform.Find("Anim/frame").GetComponent<SwitchSprite>().ChangeSprite("lastnodeframe");
			transform.Find("Anim/topframe").gameObject.SetActive(false);
		}
		else if (UserProgress.IsGateLevel(id))
		{
			nodeSprite = "cubecompass";
		}
		else if (id < LevelDataManager.ComingSoonNodeId)
		{
			// support range : 0-9999
			TALRORALevelData data = LevelDataManager.GetLevelDataById(id) as TALRORALevelData;
			// Expects ids below ComingSoonNodeId to resolve to TALRORALevelData; objectives not
			// listed keep lightblue.
			if (data.objective == TALRORALevelData.OBJECTIVE.ReachScore)
			{
				nodeSprite = "lightpink";
			}
			else if (data.objective == TALRORALevelData.OBJECTIVE.DropToBottom)
			{
				nodeSprite = "yellow";
			}
			else if (data.objective == TALRORALevelData.OBJECTIVE.DestroyGel)
			{
				nodeSprite = "lightblue";
			}
			else if (data.objective == TALRORALevelData.OBJECTIVE.DestroyCube)
			{
				nodeSprite = "green";
			}
			else if (data.objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
			{
				nodeSprite = "skull";
				transform.Find("Anim/Sprite/Text").gameObject.SetActive(false);
				
				Transform sprite = transform.Find("Anim/Sprite");
				sprite.GetComponent<SwitchSprite>().ChangeSprite("skull");
				sprite.localScale = new Vector3(0.6f, 0.6f, 1f);
				
				transform.Find("Anim/bg").GetComponent<SwitchSprite>().ChangeSprite("skullbg");
				
				transform.Find("Anim/frame").GetComponent<SwitchSprite>().ChangeSprite("skullframe");
				
				Transform topframe = transform.Find("Anim/topframe");
				// Boss nodes move and shrink the top frame to fit the skull frame.
				topframe.localPosition = new Vector3(1.5f, 42f ,-2);
				topframe.localScale = new Vector3(0.8f, 0.8f, 1f);
			}
		}
		SwitchSprite sp = transform.Find("Anim").Find("Sprite").GetComponent<SwitchSprite>();
		sp.ChangeSprite(nodeSprite);
	}
	
	protected override void setButtonDisable(bool isDisabled)
	{
		if (NodeId != LevelDataManager.ComingSoonNodeId)
		{
			// The top frame shows only while the node isn't disabled, and the coming-soon node's
			// top frame is left alone.
			transform.Find("Anim/topframe").gameObject.SetActive(_disabled ? false : true);
		}
		
		SwitchSprite sp = transform.Find("Anim").Find("Sprite").GetComponent<SwitchSprite>();
		Transform levelNumText = transform.Find("Anim/Sprite/Text");
		if (isDisabled == true)
		{
			// Ids of 10000 and up take the compass sprite; below that, nodes past coming-soon go
			// grey with no number, locked boss nodes use skulldisable, and others go grey with a
			// grey number.
			if (NodeId < 10000)
			{
				if (NodeId > LevelDataManager.ComingSoonNodeId)
				{
					sp.ChangeSprite("grey");
					if (levelNumText)
					{
						levelNumText.gameObject.SetActive(false);
					}
				}
				else if (NodeId < LevelDataManager.ComingSoonNodeId && (LevelDataManager.GetLevelDataById(NodeId) as TALRORALevelData).objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
				{
					sp.ChangeSprite("skulldisable");
					if (levelNumText)
					{
						levelNumText.gameObject.SetActive(false);
					}
				}
				else
				{
					sp.ChangeSprite("grey");
					if (levelNumText)
					{
						levelNumText.GetComponent<TextMesh>().color = Color.grey;
					}
				}
			}
			else
			{
				sp.ChangeSprite("cubecompass");
			}
		}
		else
		{
			sp.ChangeSprite(nodeSprite);
			if (levelNumText)
			{
				levelNumText.GetComponent<TextMesh>().color = new Color(0.2627451f, 0.11764706f, 0.22352941f);
			}
		}
	}
	
	public void PlayNodeRevealAnimation(Transform ps)
	{
		if (NodeId < 10000 
		    && (LevelDataManager.GetLevelDataById(NodeId) as TALRORALevelData).objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
		{
			this.transform.Find("Anim").GetComponent<Animator>().Play("BossNodeReveal");
		}
		else
		{
			this.transform.Find("Anim").GetComponent<Animator>().Play("LevelReveal");

			// Non-boss reveals spawn the particle prefab 50 units further along negative z, under
			// this node's parent.
			Transform psTransform = GameObject.Instantiate (ps, new Vector3(
				this.transform.position.x, 
				this.transform.position.y,
				this.transform.position.z - 50), ps.transform.rotation) as Transform;
			psTransform.parent = this.transform.parent;
			psTransform.localScale = Vector3.one;
		}
	}
	
	public bool IsBossLevelNode()
	{
		if (NodeId < 10000
		    && (LevelDataManager.GetLevelDataById(NodeId) as TALRORALevelData).objective == TALRORALevelData.OBJECTIVE.DefeatBoss)
		{
			return true;
		}
		return false;
	}
}

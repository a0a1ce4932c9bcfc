/*
 * Plays a set of tagged TransitionNode objects on this GameObject against one shared timer. Nodes
 * are added through AddNode or ParseXmlTransitionNode, then initialised together by Init (called
 * from Start) or one at a time by CommitNode after that. Each frame, Update advances the timer,
 * runs every node whose start time has been reached, removes nodes whose Update returns false, and
 * recomputes isActive. Tag lookups act on the first node with a matching tag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Transition : MonoBehaviour {
    public string XMLFile;
    public Transform owner;
    private XmlElement xmlElement;

    private float timer;
    private List<TransitionNode> nodes;
    private List<TransitionNode> destroyNodes;
    private bool _initialized = false;
    private bool _active = false;

    // Use this for initialization
    void Start() {
        Init();
    }

    /// <summary>
    /// Every node gets the full list in Init, so nodes can refer to each other. Zero-duration nodes
    /// are applied at time 0 straight away instead of waiting for the first Update.
    /// </summary>
    public void Init()
    {
        if (_initialized)
            return;

        timer = 0;
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                node.Init(this.gameObject, owner, nodes, XMLFile);
            }

            foreach (TransitionNode node in nodes)
            {
                if (node.duration == 0)
                    node.Update(this.gameObject, timer);
            }
        }
        // This stays true until the next Update recomputes it from the nodes.
        _active = true;
        _initialized = true;
    }

    /// <summary>
    /// Each child element is parsed into the new node. A "clone" element instead copies the first
    /// node whose tag equals its text, and is ignored if there is no match.
    /// </summary>
    void ParseXmlTransitionNode(XmlNodeList nodeList, string tag)
    {
        TransitionNode node = AddNode(tag);
        foreach (XmlNode xmlNode in nodeList)
        {
            if (xmlNode.Name != "clone")
            {
                node.ParseXmlNode(xmlNode, XMLFile);
                continue;
            }

            foreach (TransitionNode node1 in nodes)
            {
                if (node1.tag != xmlNode.InnerText)
                    continue;

                node.Clone(node1);
                break;
            }
        }
    }

    /// <summary>
    /// Both lists are created together, so destroyNodes exists whenever nodes does. Duplicate tags
    /// are allowed, but lookups only find the first.
    /// </summary>
    public TransitionNode AddNode(string tag)
    {
        TransitionNode node = new TransitionNode();
        node.tag = tag;
        if (nodes == null)
        {
            nodes = new List<TransitionNode>();
            destroyNodes = new List<TransitionNode>();
        }
        nodes.Add(node);
        return node;
    }

    /// <summary>
    /// Before Init, nodes are left for Init to set up; after it, each committed node is initialised
    /// on its own.
    /// </summary>
    public void CommitNode(TransitionNode node)
    {
        if (!_initialized)
            return;

        node.Init(this.gameObject, owner, nodes, XMLFile);
    }

    public void ActivateNode(string tag)
    {
        // active this node
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                if (node.tag == tag)
                {
                    // The node is reset with the current timer, so it restarts relative to now
                    // rather than from zero.
                    node.Reset(this.gameObject, timer);
                    return;
                }
            }
        }
    }

    public void DeactivateNode(string tag)
    {
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                if (node.tag == tag)
                {
                    node.Stop();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// This stops every node and rewinds the timer to 0, but only when the list exists.
    /// </summary>
    public void Reset()
    {
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                node.Stop();
            }
            timer = 0;
        }
    }

    public void DeactivateAllNodes()
    {
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                node.Stop();
            }
        }
    }

    /// <summary>
    /// return true if node is active false otherwise.
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public bool IsNodeActive(string tag)
    {
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                if (node.tag == tag)
                {
                    return node.active;
                }
            }
        }
        return false;
    }

    public TransitionNode GetNode(string tag)
    {
        if (nodes != null)
        {
            foreach (TransitionNode node in nodes)
            {
                if (node.tag == tag)
                {
                    return node;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns false when no node has the tag.
    /// </summary>
    public bool SetNodeTarget(string tag, Vector3 pos)
    {
        TransitionNode node = GetNode(tag);
        if (node != null)
        {
            node.target = pos;
            return true;
        }
        return false;
    }

    /// <summary>
    /// With no nodes, isActive becomes false. Nodes with a negative startTime never run.
    /// </summary>
    void Update() {
        _active = false;
        if (nodes != null && nodes.Count > 0)
        {
            timer += Time.deltaTime;
            foreach (TransitionNode node in nodes)
            {
                if (node.startTime >= 0 && timer >= node.startTime)
                {
                    if (!node.Update(this.gameObject, timer))
                    {
                        if (node.debug)
                            Utils.LogError("remove node:" + node.tag + ": " + XMLFile);
                        destroyNodes.Add(node);
                    }
                    // Stays true while any node that ran this frame is unfinished.
                    _active |= (node != null) && !node.finished;

                }
            }
            // Removal is deferred to this point because removing from nodes inside its foreach
            // would throw InvalidOperationException.
            while (destroyNodes.Count > 0)
            {
                nodes.Remove(destroyNodes[0]);
                destroyNodes.RemoveAt(0);
            }
        }
    }

    public bool isActive { get { return _active; } }

    /// <summary>
    /// Each pass adds 10 seconds and calls Update directly, all within the same frame. For example,
    /// a node with startTime 25 first runs on the third pass, at timer 30.
    /// </summary>
    public void JumpToFinish()
    {
        while (isActive)
        {
            timer += 10.0f;
            Update();
        }
    }

    /// <summary>
    /// This empties nodes only; destroyNodes and the timer are left as they are.
    /// </summary>
    public void ClearAllNode()
    {
        if (nodes != null)
        {
            nodes.Clear();
        }
    }
}

/// <summary>
/// A plain field holder that pairs a tag with a TransitionNode and loop counters, with no logic of
/// its own.
/// </summary>
public class TargetNode
{
    public string tag;
    public TransitionNode node;
    public bool resetLoop;
    public int loop;
    public int loopCount;
}

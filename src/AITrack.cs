using System;
using System.Collections.Generic;
using UnityEngine;

public class AITrack : MonoBehaviour {

    /// <summary>
    /// Bounds the walk in CheckTrackValid so a loop that never returns to the start node stops
    /// instead of running forever.
    /// </summary>
    private const int MaxNumNodes = 1000; // More nodes than this means an error in the graph

    private bool valid; // Is the track valid to start the AI?
    private bool initialized;
    private int numNodes = 0;
    private AITrackLink[] links;

    // This might change in the editor, and it's a complicated graph structure, so let's just forget about a tree structure
    public AITrackNode startNode;
    private AITrackNode[] nodes;
    
    private float totalTrackDistance = 1;


    public bool Initialized { get { return initialized; } }

	// Use this for initialization
	void Start ()
    {
        this.Init();
	}

    public void DebugRender()
    {
    }
    
    public void Init()
    {
        if (initialized)
        {
            return;
        }

        this.valid = this.CheckTrackValid();

        if(!valid)
        {
            Debug.LogWarning("AI Track is not valid!");
            return;
        }

        this.BuildLinks();
        this.FindAllNodes();
        this.CalculateNodeDistancesAlongTrack();

        initialized = true;
    }

    private bool CheckTrackValid()
    {
        if(startNode == null)
        {
            numNodes = 0;
            return false;
        }
        // Only the first next branch is followed, so validity checks that the main path returns to
        // the start node; side branches are not walked.
        AITrackNode nextNode = startNode.next[0];
        numNodes = 1;

        // Check that the numNodes is not too big (that might mean an error in the graph)
        // and that nextNode is not NULL
        while (nextNode != null && nextNode != startNode && numNodes < MaxNumNodes)
        {
            nextNode = nextNode.next[0];
            numNodes++;
        }

        if(nextNode == null)
        {
            Debug.LogError("The track is not valid: found a node with no next node!");
            return false;
        }

        // Reaching the cap without returning to the start means the main path loops without
        // passing the finish line.
        if(numNodes >= MaxNumNodes)
        {
            Debug.LogError("The track is not valid: the track has an internal loop that excludes the finish line");
            return false;
        }
        // Why don't we check for cycles? Because it would be very, VERY hard to setup them (you need more than one node with zero previous nodes).
        // Also, if there is a loop it will necessarily excludes the finish line, so this check is one more that will help us find where we messed it up :-)

        return true;
    }

    private void BuildLinks()
    {
        DebugUtils.Assert(valid, "If the track is not valid we can't build the links!");

        List<AITrackLink> linksList = new List<AITrackLink>();
        List<AITrackNode> usedNodes = new List<AITrackNode>();

        CreateLinks(startNode, usedNodes, linksList);

        links = linksList.ToArray();

        Logger.Log(LogChannels.AI, "AI Track built! " + links.Length + " links created");
    }

    private void CreateLinks(AITrackNode node, List<AITrackNode> usedNodes, List<AITrackLink> listLinks)
    {
        // The graph has merges and a loop back to the start, so visited nodes are skipped to
        // create each link once and stop the recursion.
        if(usedNodes.Contains(node))
        {
            return;
        }
        usedNodes.Add(node);
        for(int i=0; i<node.next.Length; ++i)
        {
            AITrackLink link = new AITrackLink(node, node.next[i]);
            listLinks.Add(link);
            node.AddNextLink(link);
            node.next[i].AddPrevLink(link);

            // Recursion depth grows with the length of the main path, one frame per node.
            CreateLinks(node.next[i], usedNodes, listLinks);
        }
    }

    private void FindAllNodes()
    {
        // Using the simplest Breadth-First Search we can think about :-)
        // (used to get the DistFromStart and to destroy the nodes when needed)

        List<AITrackNode> foundNodes = new List<AITrackNode>(numNodes);
        List<AITrackNode> nodesToExplore = new List<AITrackNode>();

        nodesToExplore.Add(startNode);
        while(nodesToExplore.Count > 0)
        {
            AITrackNode node = nodesToExplore[0];
            nodesToExplore.RemoveAt(0);
            foundNodes.Add(node);

            for (int i = 0; i < node.next.Length; ++i) // Check all the next nodes
            {
                // Both visited and queued nodes are checked, so a node reached by two
                // branches is queued and added to the found list only once.
                if (foundNodes.IndexOf(node.next[i]) < 0 && nodesToExplore.IndexOf(node.next[i]) < 0) // If we haven't visited it, let's add it to the finishNodes
                {
                    nodesToExplore.Add(node.next[i]);
                }
            }
        }

        nodes = foundNodes.ToArray();
        numNodes = nodes.Length;
    }

    private void CalculateNodeDistancesAlongTrack()
    {
        // A somehow "field" (vector) defining for each node the side vector at that node
        // We initialize it the vectors using the node's "side"

        // For that we need a graph algorithm that will find the distance of a node wrt the one at the beginning of the graph
        // We'll start from the start node, and we'll go trying to calculate the distance of a node visiting all nodes without having to
        // calculate the distance of a node too early (because we need the distance of all of that node's previous nodes first)

        List<AITrackNode> nodesPending = new List<AITrackNode>(numNodes);
        for (int i=0; i<nodes.Length; ++i) // Initialize all the nodes beside the StartNode
        {
            nodes[i].totalDistanceFromStartLine = -1;
            nodesPending.Add(nodes[i]);
        }
        startNode.totalDistanceFromStartLine = 0;
        nodesPending.Remove(startNode);
        while (nodesPending.Count > 0)
        {
            AITrackNode nextNode = null;
            // The loop stops at the first ready node and removes it by index; one node is
            // processed per pass.
            for (int i = 0; i < nodesPending.Count; ++i)
            {
                if (nodesPending[i].CanCalculateDistFromStart())
                {
                    nextNode = nodesPending[i];
                    nodesPending.RemoveAt(i);
                    break;
                }
            }
            // Falls back to the first pending node so the loop always ends even if no node has all
            // its previous distances ready.
            if (nextNode == null)
            {
                // NOT available... that means that someone didn't have a node or sth :-S. Well, let's just get the first node and calc the dist without caring about the prev nodes ^_^r
                Debug.LogWarning("WTF?! We couldn't find a node to calculate the distance for the track?!");
                nextNode = nodesPending[0];
                nodesPending.RemoveAt(0);
            }
            nextNode.CalculateDistanceFromStartLine();
        }

        // Recalculating the start node now gives the full lap length through its previous nodes;
        // it is then reset to 0 so the start stays the origin.
        startNode.CalculateDistanceFromStartLine();
        this.totalTrackDistance = startNode.totalDistanceFromStartLine;
        startNode.totalDistanceFromStartLine = 0;
    }



    // Given a position in 3d, find the track position (a link and a uv)
    // This is the order:
    //    1. If the point is in the link actually render (actually, is close to the plane of the link, which is much more than what it's actually rendered

    public void FindTrackPositionAllTrack(Vector3 pos, out AITrackLink link, out Vector2 linkUV)
    {
        // First of all, if the pos is not too close to the track, try to put us to the closest link's UV
        link = null;
        foreach (AITrackLink l in links)
        {
            if (l.PointInLink(pos))
            {
                link = l;
                break;
            }
        }
        if (link == null)
        {
            float minDist = float.MaxValue;
            foreach (AITrackLink l in links)
            {
                float dist = l.DistanceToLinkCenterLine(pos);
                if (dist < minDist)
                {
                    minDist = dist;
                    link = l;
                }
            }
        }

        // Assumes at least one link exists; with an empty array link stays null here.
        linkUV = link.GetUV(pos);
    }

    public void UpdateTrackPosition(Vector3 pos, ref AITrackLink link, ref Vector2 linkUV)
    {
        // First of all, if the pos is not too close to the track, try to put us to the closest link's UV
        linkUV = link.GetUV(pos);
        // The lateral range accepts half a track width beyond each edge, so cars slightly off the
        // road still stay on their link without a full search.
        if (linkUV.y >= 0 && linkUV.y <= 1 && linkUV.x >= -0.5f && linkUV.x <= 1.5f)
        {
            return;
        }

        // Otherwise, we'll check the next possible links
        List<AITrackLink> linksToCheck;
        // Past the middle of the link the car most likely left through the end, so the next links
        // are tried; otherwise the previous ones.
        if (linkUV.y > 0.5f)
        {
            linksToCheck = link.NextLinks;
        }
        else
        {
            linksToCheck = link.PrevLinks;
        }

        for (int i = 0; i < linksToCheck.Count; ++i)
        {
            link = linksToCheck[i];
            linkUV = link.GetUV(pos);

            if (linkUV.y >= 0 && linkUV.y <= 1 && linkUV.x >= -0.5f && linkUV.x <= 1.5f)
            {
                return;
            }
        }

        // If none fits, then well... redo it from the beginning ^_^r
        this.FindTrackPositionAllTrack(pos, out link, out linkUV);
    }

    public Vector3 GetPoint(AITrackLink link, Vector2 uv)
    {
        return link.GetPoint(uv);
    }

    public int GetLinkIndex(AITrackLink link)
    {
        for(int i=0; i<links.Length; ++i)
        {
            if(links[i] == link)
            {
                return i;
            }
        }
        return -1;
    }

    public void GetPointsInAITrack(float progressInTrack, out AITrackLink[] links, out Vector2[] uvs)
    {
        List<AITrackLink> listLinks = new List<AITrackLink>();
        List<Vector2> listUVs = new List<Vector2>();

        this.GetPointsInAITrack(progressInTrack, out listLinks, out listUVs);

        links = listLinks.ToArray();
        uvs = listUVs.ToArray();
    }

    public void GetPointsInAITrack(float progressInTrack, out List<AITrackLink> listLinks, out List<Vector2> listUVs)
    {
        listLinks = new List<AITrackLink>();
        listUVs = new List<Vector2>();

        // Progress is a fraction of a lap: 0.25 on a 2000 m track looks for every link spanning
        // 500 m from the start.
        float pctDist = Mathf.Clamp01(progressInTrack) * this.totalTrackDistance;

        // Calculamos en que nodo estamos
        for (int i = 0; i < nodes.Length; ++i)
        {
            AITrackNode node = nodes[i];
            float nodeDist = node.totalDistanceFromStartLine;

            // Si es anterior a ese nodo, claramente NO podemos estar en las líneas que salen de ese nodo
            if (pctDist >= nodeDist)
            {
                for (int j = 0; j < node.NextLinks.Count; ++j)
                {
                    float nextDist = node.NextLinks[j].Next.totalDistanceFromStartLine;
                    // Links ending at the start node carry distance 0 there, so they are measured
                    // to the full lap length instead.
                    if (nextDist == 0)
                    {
                        nextDist = totalTrackDistance;
                    }

                    if (pctDist <= nextDist)
                    {
                        // Several links can match where the track branches, so one point is
                        // returned per parallel link, all on the center line.
                        listLinks.Add(node.NextLinks[j]);
                        float nodeUV = (pctDist - nodeDist) / (nextDist - nodeDist);
                        listUVs.Add(new Vector2(0.5f, nodeUV));
                    }
                }
            }
        }
    }

    public void BuildFromLogicTrack(Track track)
    {
        BuildFromLogicTrack(track, 1);
    }

    public void BuildFromLogicTrack(Track track, float widthProp)
    {
        this.DestroyAllAINodes();
        TrackNode orgNode = track.finishLine;

        // Primero crea una estructura "árbol" para el AI (os nodos de momento son al revés en el track, hay que darle la vuelta)
        startNode = CreateAITrackNode(orgNode, widthProp);
        orgNode = orgNode.next;
        AITrackNode currAINode = startNode;
        AITrackNode nextAiNode = null;

        while (orgNode != track.finishLine)
        {
            nextAiNode = CreateAITrackNode(orgNode, widthProp);
            currAINode.next = new AITrackNode[] { nextAiNode };
            orgNode = orgNode.next;
            currAINode = nextAiNode;
        }
        // Closes the loop so the last node leads back to the start, which the validation walk
        // requires.
        currAINode.next = new AITrackNode[] { startNode };
        nextAiNode = startNode.next[0];
        currAINode = startNode;
        while (nextAiNode != startNode)
        {
            nextAiNode.prev.Add(currAINode);
            currAINode = nextAiNode;
            nextAiNode = nextAiNode.next[0];
        }
        // The walk stops when it reaches the start again, so the start node's previous link is
        // added here.
        nextAiNode.prev.Add(currAINode);

        this.valid = this.CheckTrackValid();


        // Now calculate the transform for each node
        nextAiNode = startNode.next[0];
        // The start node is skipped, so its transform is not recalculated here.
        while (nextAiNode != startNode)
        {
            nextAiNode.CalculateTransform();
            nextAiNode = nextAiNode.next[0];
        }

        this.BuildLinks();
        this.FindAllNodes();
        this.CalculateNodeDistancesAlongTrack();

        initialized = true;
    }

    private void DestroyAllAINodes()
    {
        // Links are dropped first so nothing keeps pointing at the nodes being destroyed.
        this.links = null;
        if(startNode == null)
        {
            return;
        }
        List<AITrackNode> destroyed = new List<AITrackNode>();
        List<AITrackNode> pendingToBeDestroyed = new List<AITrackNode>();
        pendingToBeDestroyed.Add(startNode);
        while (pendingToBeDestroyed.Count > 0)
        {
            AITrackNode node = pendingToBeDestroyed[pendingToBeDestroyed.Count - 1];
            pendingToBeDestroyed.RemoveAt(pendingToBeDestroyed.Count - 1);
            if (destroyed.IndexOf(node) >= 0) // We already destroyed it, we do nothing :-)
            {
                continue;
            }

            destroyed.Add(node);
            for (int i = 0; i < node.next.Length; ++i)
            {
                pendingToBeDestroyed.Add(node.next[i]);
            }
        }
        while (destroyed.Count > 0)
        {
            GameObject.Destroy(destroyed[destroyed.Count - 1].gameObject);
            destroyed.RemoveAt(destroyed.Count - 1);
        }
        startNode = null;
    }

    private AITrackNode CreateAITrackNode(TrackNode node, float widthProp)
    {
        GameObject newNodeGameObj = new GameObject("AI" + node.name);
        newNodeGameObj.transform.parent = this.transform;
        newNodeGameObj.transform.localScale = new Vector3(1, 1, 1);
        AITrackNode newAITrackNode = newNodeGameObj.AddComponent<AITrackNode>();
        newNodeGameObj.transform.position = node.transform.position;
        newAITrackNode.width = node.width * widthProp;

        return newAITrackNode;
    }
}

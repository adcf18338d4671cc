using System.Collections.Generic;
using UnityEngine;

public class AINodePath
{
    private Dictionary<int, int> _nodeValues;

    public AINodePath(AINode endNode, bool ignoreClosedNodes = false)
    {
        _nodeValues = new Dictionary<int, int>();

        // This is our end node, so mark it
        List<AINode> currentNodes = new List<AINode>();
        currentNodes.Add(endNode);
        
        int whileLoop = 1000000;
        _nodeValues[endNode.index] = 0;
        while(currentNodes.Count > 0 && whileLoop > 0)
        {
            List<AINode> nextNodes = new List<AINode>();

            foreach(AINode currentNode in currentNodes)
            {
                if(!ignoreClosedNodes && currentNode.closed)
                {
                    continue;
                }

                // For each node check neighbours and see if a better route comes from previous node
                foreach(int neighbour in currentNode.neighbours)
                {
                    AINode neighbourNode = AINodeMap.instance.GetNode(neighbour);
                    if(neighbourNode == null)
                    {
                        continue;
                    }

                    if (!ignoreClosedNodes && neighbourNode.closed)
                    {
                        continue;
                    }
                    
                    int dist = _nodeValues[currentNode.index] + Mathf.RoundToInt(Vector3.Distance(currentNode.position, neighbourNode.position) * 10);
                    
                    if (_nodeValues.ContainsKey(neighbour))
                    {
                        // We only want to update if this is a shorter distance, and add to the next loop
                        if (dist < _nodeValues[neighbour])
                        {
                            _nodeValues[neighbour] = dist;
                            nextNodes.Add(neighbourNode);
                        }
                    }
                    else
                    {
                        _nodeValues[neighbour] = dist;
                        nextNodes.Add(neighbourNode);
                    }
                }
            }

            whileLoop--;

            currentNodes = nextNodes;
        }

        if(whileLoop == 0)
        {
            DebugUtils.LogError("Probably something wrong with the pathing algorithm!");
        }
    }

    /// <summary>
    /// Gets the closest node to a starting node that monsters can see
    /// </summary>
    public AINode GetBestVisibleTargetNode(AINode fromNode)
    {
        if(fromNode == null || !_nodeValues.ContainsKey(fromNode.index))
        {
            return null;
        }

        AINode currentNode = fromNode;
        for(int i = 10000; i > 0 ; i --)
        {
            // Check neighbours, get it with the lowest value
            AINode newNode = null;
            foreach(int neighbour in currentNode.neighbours)
            {
                // Sanity check that neighbour is good to check
                if(_nodeValues.ContainsKey(neighbour))
                {
                    // Check if this is a lower value than the currentnode, so we can keep following the path
                    if(_nodeValues[neighbour] < _nodeValues[currentNode.index])
                    {
                        if(newNode == null || _nodeValues[neighbour] < _nodeValues[newNode.index])
                        {
                            AINode newAINode = AINodeMap.instance.GetNode(neighbour);

                            // Check this node is a node we can see, it's not closed,
                            if (!newAINode.closed && AINodeMap.instance.CanSee(fromNode, newAINode))
                            {
                                newNode = newAINode;   
                            }
                        }
                    }
                }
            }

            // End of the road - there's no more paths that are shorter from here
            if(newNode == null)
            {
                break;
            }

            Debug.DrawLine(currentNode.position, newNode.position, Color.magenta);
            currentNode = newNode;
        }
        
        return currentNode;
    }

    /// <summary>
    /// Checks the next line for a node
    /// </summary>
    public AINode GetNextNode(AINode currentNode)
    {
        if (currentNode == null || !_nodeValues.ContainsKey(currentNode.index))
        {
            return null;
        }

        // Check neighbours, get it with the lowest value
        AINode newNode = null;
        foreach (int neighbour in currentNode.neighbours)
        {
            // Sanity check that neighbour is good to check
            if (_nodeValues.ContainsKey(neighbour))
            {
                // Check if this is a lower value than the currentnode, so we can keep following the path
                if (_nodeValues[neighbour] < _nodeValues[currentNode.index])
                {
                    if (newNode == null || _nodeValues[neighbour] < _nodeValues[newNode.index])
                    {
                        AINode newAINode = AINodeMap.instance.GetNode(neighbour);

                        // Check this node is a node we can see
                        if (!newAINode.closed && AINodeMap.instance.CanSee(currentNode, newAINode))
                        {
                            newNode = newAINode;
                        }
                    }
                }
            }
        }

        return newNode;
    }
}

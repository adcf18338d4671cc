using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AINode
{
    public int index;
    public Vector3 position;
    public int numOccupants;
    public int[] visibleNodes;
    public int[] neighbours;
    public Vector3[] samplePositions;
    public bool closed;
    public bool highCeiling = true;

    public AINode(int index, Vector3 position)
    {
        this.index = index;
        this.position = position;

        closed = false;
    }
}

public class AINodeMap : SingletonBehaviour<AINodeMap>
{
    [SerializeField]
    private int _width = 40;

    [SerializeField]
    private int _length = 40;

    [SerializeField]
    private float _spacing = 3f;

    public List<AINode> _nodes;
    private Dictionary<int, AINode> _nodeDictionary;
    
    public override void Awake()
    {
        base.Awake();

        if(this == instance)
        {
            ResetOccupants();
        }
    }
    
    public void ResetOccupants()
    {
        for (int i = 0; i < _nodes.Count; i++)
        {
            _nodes[i].numOccupants = 0;
        }
    }

    bool RayHitsWall(Vector3 position, Vector3 direction)
    {
        // Bit mask of our layers
        int worldLayerMask = LayerPresets.WorldMask | LayerPresets.PropMask;

        position += Vector3.one * 0.01f;

        // Optimisation - if our point is inside a collider we're good
        if(Physics.CheckSphere(position, 0.1f, worldLayerMask))
        {
            return true;
        }

        // It wasn't - so try and cast from our point to see if we can hit a world object
        RaycastHit hit;
        if(Physics.SphereCast(position, 0.1f, direction, out hit, float.PositiveInfinity, worldLayerMask))
        {
            // If we're hitting a world object, check the other direction to make sure it's not from the inside of the wall
            if(!Physics.Raycast(hit.point, -direction, hit.distance, worldLayerMask))
            {
                return true;
            }
        }

        return false;
    }

    private void CreateSamplePositions(AINode node, int layerMask)
    {
        Vector3 pos = node.position;
        List<Vector3> samplePositions = new List<Vector3>();

        Vector3 centralPoint = pos + new Vector3(0, _spacing / 2, 0);
        samplePositions.Add(centralPoint);

        for(int i = -1; i <= 1; ++i)
        {
            for(int j = -1; j <= 1; ++j)
            {
                if(i == 0 || j == 0)
                {
                    continue;
                }

                Vector3 samplePos = centralPoint + new Vector3(i, 0, j) * _spacing * 0.4f;
                if(!Physics.CheckSphere(samplePos, 0.1f, layerMask))
                {
                    RaycastHit hit;
                    if(!Physics.SphereCast(centralPoint, 0.1f, (samplePos - centralPoint).normalized, out hit, (samplePos - centralPoint).magnitude, layerMask))
                    {
                        samplePositions.Add(samplePos);
                    }
                }
            }
        }

        node.samplePositions = samplePositions.ToArray();
    }

    /// <summary>
    /// Creates a node map for the level
    /// </summary>
    public void Bake(Action<float> progressNotifier = null)
    {
        _nodes = new List<AINode>();

        // Loop through creating nodes for each position
        int worldLayerMask = LayerPresets.WorldMask | LayerPresets.PropMask;
        for(int i = 0; i < _width; ++i)
        {
            for(int j = 0; j < _length; ++j)
            {
                Vector3 pos = new Vector3(i * _spacing, 0, j * _spacing);

                // Check if this is a suitable node position. Use the check sphere to allow the ai to fit through spaces
                Vector3 centralPoint = pos + new Vector3(0, _spacing / 2, 0);
                if(Physics.CheckSphere(centralPoint, _spacing * 0.2f, worldLayerMask))
                {
                    // It's inside an object so we don't want to do anything
                    continue;
                }

                // Optimisation - to avoid creating nodes all over the shop we want to do a quick check to see if there's at least
                // one object nearby. It has to be at least one wall in at least 1 direction
                if(RayHitsWall(centralPoint, Vector3.right) && RayHitsWall(centralPoint, Vector3.left) && RayHitsWall(centralPoint, Vector3.forward) && RayHitsWall(centralPoint, Vector3.back))
                {
                    AINode newNode = new AINode(j * _width + i, pos);

                    // Check for a ceiling - determines how big the areas are
                    RaycastHit hitInfo;
                    if(Physics.SphereCast(centralPoint, _spacing * 0.2f, Vector3.up, out hitInfo, float.PositiveInfinity, worldLayerMask))
                    {
                        newNode.highCeiling = hitInfo.distance > 3;
                    }

                    CreateSamplePositions(newNode, worldLayerMask);
                    _nodes.Add(newNode);
                }
            }

            if(progressNotifier != null)
            {
                progressNotifier(0.5f * i / _width);
            }
        }

        // Find all the custom nodes afterwards - we'll want to link up with regular nodes
        List<AINode> customNodes = new List<AINode>();
        UnityEngine.Object[] customObjects = FindObjectsOfType(typeof(CustomAINode));
        int customNodeIndex = -2;
        for(int i = 0; i < customObjects.Length; ++i)
        {
            CustomAINode customNode = customObjects[i] as CustomAINode;
            AINode newNode = new AINode(customNodeIndex, customNode.transform.position);
            customNode.aiNodeIndex = customNodeIndex;
            CreateSamplePositions(newNode, worldLayerMask);

            customNodeIndex--;
            _nodes.Add(newNode);
            customNodes.Add(newNode);
        }

        // We have to update the dictionary after we've created new nodes
        GenerateDictionary();
        
        int nodeLoop = 0;

        // Now go through and link up to surrounding nodes - to save on space we just store the indexes of the node lists

        foreach (AINode node in _nodes)
        {
            int nodeZ = Mathf.RoundToInt(node.index / _width);
            int nodeX = node.index - nodeZ * _width;
            if (node.index < 0)
            {
                //--custom node - use its own position
                nodeX = Mathf.RoundToInt(node.position.x / _spacing);
                nodeZ = Mathf.RoundToInt(node.position.z / _spacing);
            }

            // Start off with a radius of 1, in any direction in a square, see which are visible
            List<int> visibleNodes = new List<int>();

            for(int i = 1; i < _width; ++i)
            {
                // Keep track of how many nodes we found this iteration
                int numNodesFound = visibleNodes.Count;

                // As we go around nodes, this makes an expanding circle, this kind of works like drawing a line outwards to see what we can see, but expands vertically
                for(int j = -i; j <= i; ++j)
                {
                    // Top and bottom - we can see this
                    AINode newNode = GetNode(nodeX + j, nodeZ - i);
                    if (IsClearPathRaycast(node, newNode))
                    {
                        visibleNodes.Add(newNode.index);
                    }
                    
                    AINode newNode2 = GetNode(nodeX + j, nodeZ + i);
                    if (IsClearPathRaycast(node, newNode2))
                    {
                        visibleNodes.Add(newNode2.index);
                    }


                    // Sides - we want to stop a vigourous diagonal line
                    if(j > -i && j < i)
                    {
                        // Left and right
                        AINode newNode3 = GetNode(nodeX - i, nodeZ + j);
                        if (IsClearPathRaycast(node, newNode3))
                        {
                            visibleNodes.Add(newNode3.index);
                        }

                        AINode newNode4 = GetNode(nodeX + i, nodeZ + j);
                        if (IsClearPathRaycast(node, newNode4))
                        {
                            visibleNodes.Add(newNode4.index);
                        }
                    }
                }

                // So we found no nodes in this iteration, meaning there are no possible nodes outside of this range
                if(visibleNodes.Count == numNodesFound)
                {
                    break;
                }
            }

            node.visibleNodes = visibleNodes.ToArray();
            
            List<int> neighbours = new List<int>();

            // Get surrounding nodes and then raycast to see which is the closest we can walk to
            List<AINode> surroundingNodes = GetNeighbouringNodes(node);
            foreach(AINode neighbourNode in surroundingNodes)
            {
                if (IsClearPathRaycast(node, neighbourNode, false))
                {
                    neighbours.Add(neighbourNode.index);
                }
            }
            node.neighbours = neighbours.ToArray();

            nodeLoop ++;
            if(nodeLoop % 10 == 0 && progressNotifier != null)
            {
                progressNotifier(0.5f + 0.5f * nodeLoop / _nodes.Count);
            }
        }
        
        // Go through custom nodes and make sure neighbours have a connection back
        foreach (AINode customNode in customNodes)
        {
            foreach(int neighbourIndex in customNode.neighbours)
            {
                AINode neighbourNode = GetNode(neighbourIndex);
                if(neighbourNode != null)
                {
                    List<int> original = new List<int>(neighbourNode.neighbours);
                    if(!original.Contains(customNode.index))
                    {
                        original.Add(customNode.index);
                        neighbourNode.neighbours = original.ToArray();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Check if one node can see another
    /// </summary>
    public bool CanSee(AINode a, AINode b)
    {
        if(a == null || b == null || a.visibleNodes == null)
        {
            return false;
        }

        foreach(int j in a.visibleNodes)
        {
            if (j == b.index)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks if two nodes have a point in common that they can both see
    /// </summary>
    public bool HasSharedVisiblity(AINode a, AINode b)
    {
        if(a == null || b == null)
        {
            return false;
        }

        foreach(int j in a.visibleNodes)
        {
            foreach(int k in b.visibleNodes)
            {
                if(j == k)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Check if the pathway from one node to another is clear
    /// </summary>
    bool IsClearPathRaycast(AINode a, AINode b, bool fineDetail = true)
    {
        if (a == null || b == null)
        {
            return false;
        }

        int worldLayerMask = LayerPresets.WorldMask | LayerPresets.PropMask;

        // Just to make sure the ground is out of the way
        Vector3 aCentre = a.position + Vector3.up * 0.5f * _spacing;
        Vector3 bCentre = b.position + Vector3.up * 0.5f * _spacing;
        
        if (fineDetail == false)
        {
            RaycastHit hit;
            return !Physics.SphereCast(aCentre, 0.1f, (bCentre - aCentre).normalized, out hit, (bCentre - aCentre).magnitude, worldLayerMask);
        }

        // If it passes within the vision check, that counts as clear too
        if(CanSee(a, b) || CanSee(b, a))
        {
            return true;
        }

        foreach(Vector3 aPos in a.samplePositions)
        {
            foreach(Vector3 bPos in b.samplePositions)
            {
                RaycastHit hit;
                if(!Physics.SphereCast(aPos, 0.1f, (bPos - aPos).normalized, out hit, (bPos - aPos).magnitude, worldLayerMask))
                {
                    return true;
                }
            }
        }
        return false;
    }

    void GenerateDictionary()
    {
        _nodeDictionary = new Dictionary<int, AINode>();
        foreach (AINode node in _nodes)
        {
            _nodeDictionary[node.index] = node;
        }
    }

    /// <summary>
    /// Get a node by index
    /// </summary>
    public AINode GetNode(int index)
    {
        if (index != -1)
        {
            if (_nodeDictionary == null)
            {
                GenerateDictionary();
            }

            if (_nodeDictionary.ContainsKey(index))
            {
                return _nodeDictionary[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Get a node by x and z coordinates
    /// </summary>
    public AINode GetNode(int x, int z)
    {
        if(x >= 0 && z >= 0 && x < _width && z < _length)
        {
            return GetNode(z * _width + x);
        }

        return null;
    }

    /// <summary>
    /// Get a node by position
    /// </summary>
    public AINode GetNode(Vector3 position)
    {
        int nodeIndex = PositionToIndex(position);
        return GetNode(nodeIndex);
    }

    /// <summary>
    /// Gets the node index for a position, or -1 if out of range
    /// </summary>
    int PositionToIndex(Vector3 position)
    {
        int posX = Mathf.RoundToInt(position.x / _spacing);
        int posZ = Mathf.RoundToInt(position.z / _spacing);

        if(posX >= 0 && posZ >= 0 && posX < _width && posZ < _length)
        {
            return posZ * _width + posX;
        }

        return -1;
    }

    void CheckClosestNode(AINode toCheck, Vector3 position, ref AINode closestNode, ref float closestNodeSqrDistance)
    {
        if (toCheck == null)
        {
            return;
        }

        float sqrDistance = (toCheck.position - position).sqrMagnitude;

        if (closestNode == null || sqrDistance < closestNodeSqrDistance)
        {
            closestNode = toCheck;
            closestNodeSqrDistance = sqrDistance;
        }
    }

    /// <summary>
    /// Gets the closest node to a given position
    /// </summary>
    public AINode GetClosestNode(Vector3 position)
    {
        AINode exactNode = GetNode(position);
        if(exactNode != null)
        {
            return exactNode;
        }

        int posX = Mathf.RoundToInt(position.x / _spacing);
        int posZ = Mathf.RoundToInt(position.z / _spacing);

        // To find the closest node we work out in square and then check the nodes we collect
        // As soon as we find one that's in range it's the closest
        for(int i = 1; i < _width; ++i)
        {
            // As we go around nodes, this makes an expanding circle, this kind of works like drawing a line outwards to see what we can see, but expands vertically
            AINode closestNode = null;
            float closestNodeDistance = 0;
            for(int j = -i; j <= i; ++j)
            {
                // Top and bottom - we can see this
                AINode newNode = GetNode(posX + j, posZ - i);
                CheckClosestNode(newNode, position, ref closestNode, ref closestNodeDistance);

                AINode newNode2 = GetNode(posX + j, posZ + i);
                CheckClosestNode(newNode2, position, ref closestNode, ref closestNodeDistance);

                // Sides - we want to stop a vigourous diagonal line
                if (j > -i && j < i)
                {
                    // Left and right
                    AINode newNode3 = GetNode(posX - i, posZ + j);
                    CheckClosestNode(newNode3, position, ref closestNode, ref closestNodeDistance);

                    AINode newNode4 = GetNode(posX + i, posZ - j);
                    CheckClosestNode(newNode4, position, ref closestNode, ref closestNodeDistance);
                }
            }

            if(closestNode != null)
            {
                return closestNode;
            }
        }

        // We didn't find anything?!

        return null;
    }

    List<AINode> GetNeighbouringNodes(AINode node)
    {
        List<AINode> neighbours = new List<AINode>();

        int nodeZ = Mathf.RoundToInt(node.index / _width);
        int nodeX = node.index - nodeZ * _width;
        if(node.index < 0)
        {
            nodeX = Mathf.RoundToInt(node.position.x / _spacing);
            nodeZ = Mathf.RoundToInt(node.position.z / _spacing);
        }
        
        for (int i = -1; i <= 1; ++i)
        {
            // Top and bottom - we can see this
            AINode newNode = GetNode(nodeX + i, nodeZ - 1);
            if(newNode != null)
            {
                neighbours.Add(newNode);
            }
            AINode newNode2 = GetNode(nodeX + i, nodeZ + 1);
            if(newNode2 != null)
            {
                neighbours.Add(newNode2);
            }

            // Sides - we want to stop a vigourous diagonal line
            if (i > -1 && i < 1)
            {
                // Left and right
                AINode newNode3 = GetNode(nodeX - 1, nodeZ + i);
                if(newNode3 != null)
                {
                    neighbours.Add(newNode3);
                }
                AINode newNode4 = GetNode(nodeX + 1, nodeZ - i);
                if (newNode4 != null)
                {
                    neighbours.Add(newNode4);
                }
            }
        }

        return neighbours;
    }
}

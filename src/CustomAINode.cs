using UnityEngine;

public class CustomAINode : MonoBehaviour
{
    /// <summary>
    /// The ai node index of this custom node
    /// </summary>
    public int aiNodeIndex = -1;

    /// <summary>
    /// Gets the actual node for this object
    /// </summary>
    public AINode aiNode
    {
        get
        {
            if(SingletonBehaviour<AINodeMap>.hasInstance)
            {
                return SingletonBehaviour<AINodeMap>.instance.GetNode(aiNodeIndex);
            }

            return null;
        }
    }
}

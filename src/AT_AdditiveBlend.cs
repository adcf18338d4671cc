/*
 * A container with two fixed child slots. After the base update, it sets the local blend weight of
 * each non-null child to 1.
 */
using UnityEngine;

	public class AT_AdditiveBlend : AT_ContainerNode
	{
		public AT_AdditiveBlend()
		{
			m_expandable = false;
			NodeType = AT_NodeType.kAdditiveBlend;
			// Two empty slots are created up front; m_expandable is false.
			m_children.Add(null);
			m_children.Add(null);
		}
		
		override public void UpdateAnimation( float timeDelta )
		{
			base.UpdateAnimation(timeDelta);
			
			foreach (AT_Node child in Children)
			{
				if (child != null)
				{
					child.SetLocalBlendWeight(1.0f);
				}
			}
		}
	}

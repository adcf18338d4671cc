/*
 * A state of an animation tree: a container whose weight the transitions cross-fade. It is Current
 * while the tree is in it, and Transitioning while it is current or still fading out.
 */
using UnityEngine;

	public class AT_State : AT_ContainerNode
	{
		public string m_name;

		public AT_State(string name)
		{
			m_name = name;
			NodeType = AT_NodeType.kState;
		}

		public bool Current
		{
			get { return m_ParentTree != null && m_ParentTree.CurrentState == this; }
		}

		public bool Transitioning
		{
			get { return Current || ActualBlendWeight > 0f; }
		}
	}

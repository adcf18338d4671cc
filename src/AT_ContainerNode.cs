/*
 * An animation-tree node that holds child nodes (null slots allowed) and updates them after itself.
 */
using System.Collections.Generic;
using UnityEngine;

	public class AT_ContainerNode : AT_Node
	{
		protected bool m_expandable = true;
		protected List<AT_Node> m_children = new List<AT_Node>();

		public List<AT_Node> Children
		{
			get { return m_children; }
		}

		// Fills the first empty slot, or appends when the container may grow.
		public void AddChild(AT_Node child)
		{
			int slot = m_children.IndexOf(null);
			if (slot >= 0)
				m_children[slot] = child;
			else if (m_expandable)
				m_children.Add(child);
			else
				return;
			child.m_parent = this;
			child.m_ParentTree = m_ParentTree;
		}

		public override void UpdateAnimation(float timeDelta)
		{
			foreach (AT_Node child in m_children)
				if (child != null)
					child.UpdateAnimation(timeDelta);
		}
	}

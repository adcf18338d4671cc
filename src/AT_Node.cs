/*
 * Base of every animation-tree node: it belongs to a tree and a parent, and has a local blend weight;
 * its actual weight is the local weight times the parent's actual weight.
 */
using UnityEngine;

	public class AT_Node
	{
		public AT_Tree m_ParentTree;
		public AT_Node m_parent;
		protected float m_localBlendWeight = 1f;

		public AT_NodeType NodeType { get; set; }

		public float ActualBlendWeight
		{
			get { return m_parent == null ? m_localBlendWeight : m_localBlendWeight * m_parent.ActualBlendWeight; }
		}

		public void SetLocalBlendWeight(float w)
		{
			m_localBlendWeight = w;
		}

		public virtual void UpdateAnimation(float timeDelta)
		{}
	}

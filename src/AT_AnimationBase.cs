/*
 * Base for tree nodes that play an Animation clip: each instance takes the next value of a static
 * counter as its animation layer when constructed, and SetAnimation stores a clip name, then calls
 * the overridable Init hook.
 */
using UnityEngine;

	public class AT_AnimationBase : AT_Node
	{
		/// <summary>
		/// Shared by every instance and never reset here, so layer numbers keep rising with each
		/// construction.
		/// </summary>
		protected static int m_animationLayerCounter = 0;
		
		public Animation m_subject;
		public string m_animationName = string.Empty;
		protected string m_actualAnimationName = string.Empty;
		protected AnimationState m_animState;
		
		protected int m_animationLayer;
		public AT_AnimationBase()
		{
			m_animationLayer = m_animationLayerCounter++;
		}
		
		public int m_animationLayerOffset;
		
		public bool _randomTimeStart = false;
		
		public float m_weightMultiplier = 1.0f;
				
		public void Awake()
		{
			// Setup runs only when both a clip name and an Animation are assigned.
			if (m_animationName != string.Empty && m_subject != null)
				SetAnimation(m_animationName);
		}
		
		public void SetAnimation(string animName)
		{
			m_animationName = animName;
			Init();
		}
		
		public virtual void Init()
		{}
	}

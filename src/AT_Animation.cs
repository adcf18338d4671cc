/*
 * An animation-tree leaf that plays one clip of its Animation on its own layer, with the node's
 * actual blend weight, tells the tree "animLoop_<clip>" each time the clip wraps, and fires the
 * clip's added events (its Animation's AnimationEventController) as the clip's time passes them.
 */
using UnityEngine;

	public class AT_Animation : AT_AnimationBase
	{
		private float m_lastTime;
		private AnimationEventController.AddedAnimationEvent[] m_events;

		public AT_Animation(string animName)
		{
			m_animationName = animName;
			NodeType = AT_NodeType.kAnimation;
		}

		public override void Init()
		{
			m_actualAnimationName = m_animationName;
			m_animState = m_subject[m_actualAnimationName];
			if (m_animState == null)
				return;
			m_animState.layer = m_animationLayer + m_animationLayerOffset;
			m_animState.weight = 0f;
			m_animState.enabled = true;
			if (_randomTimeStart)
				m_animState.time = Random.Range(0f, m_animState.length);
			m_lastTime = m_animState.time;
			AnimationEventController events = m_subject.GetComponent<AnimationEventController>();
			m_events = events != null ? events.GetEventsForClip(m_actualAnimationName) : null;
		}

		public override void UpdateAnimation(float timeDelta)
		{
			if (m_animState == null)
				return;
			m_animState.weight = ActualBlendWeight * m_weightMultiplier;
			float length = m_animState.length;
			if (length > 0f && Mathf.Floor(m_animState.time / length) > Mathf.Floor(m_lastTime / length) && m_ParentTree != null)
				m_ParentTree.SendExternalRequest("animLoop_" + m_actualAnimationName);
			if (m_events != null && length > 0f && ActualBlendWeight > 0f)
			{
				float from = Mathf.Repeat(m_lastTime, length), to = Mathf.Repeat(m_animState.time, length);
				foreach (AnimationEventController.AddedAnimationEvent e in m_events)
					if (to < from ? (e.eventTime > from || e.eventTime <= to) : (e.eventTime > from && e.eventTime <= to))
						e.FireEvent();
			}
			m_lastTime = m_animState.time;
		}
	}

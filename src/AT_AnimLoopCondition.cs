/*
 * A request condition whose expected request is "animLoop_" followed by the clip name, rebuilt
 * every time the name is set.
 */
using System;
using UnityEngine;

	[Serializable]
	public class AT_AnimLoopCondition : AT_RequestCondition
	{
	    [SerializeField]
		private string _animationName = string.Empty;

		public AT_AnimLoopCondition()
		{
			m_conditionType = ConditionType.kAnimationLoop;
			// Going through the setter makes m_request follow the stored name from construction
			// on.
			animationName = _animationName;
		}

		public string animationName
		{
			get { return _animationName; }
			set
			{
				_animationName = value;
				m_request = "animLoop_" + value;
			}
		}
	}

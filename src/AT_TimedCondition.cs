/*
 * Becomes met once m_targetTime of accumulated timeDelta has passed. The Process call after a met
 * frame restarts the count from zero, so the condition meets periodically.
 */
using System;
using UnityEngine;

	[Serializable]
	public class AT_TimedCondition : AT_TransitionCondition 
	{
		public float m_targetTime = 0.0f;
		public float m_passedTime = 0.0f;
		
		public AT_TimedCondition()
		{
		    m_conditionType = ConditionType.kTimed;	
		}
	
		override public void Process(float timeDelta)
		{
			// Example: with a target of 1 and steps of 0.4, it meets on the third call (1.2); the
			// fourth call clears it and restarts at 0.4.
			if (m_conditionMet)
			{
				m_passedTime = 0.0f;
				m_conditionMet = false;
			}
			
			m_passedTime += timeDelta;
			if (m_passedTime >= m_targetTime)
			{
				m_conditionMet = true;
			}
		}
		
		override public void ResetCondition()
		{
			base.ResetCondition();
			m_passedTime = 0f;
		}
	}

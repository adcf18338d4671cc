/*
 * Each Process call draws a uniform value from 0 to 1 and marks the condition met when it falls
 * below m_probability, so 0.25 meets on about a quarter of calls.
 */
using System;
using UnityEngine;

	[Serializable]
	public class AT_ProbabilityCondition : AT_TransitionCondition
	{
		public float m_probability = 0f;
		
		public AT_ProbabilityCondition() 
		{
			m_conditionType = ConditionType.kProbability;	
		}
	
		override public void Process(float timeDelta)
		{
			float roll = UnityEngine.Random.Range(0f, 1f);
			// A probability of 0 never meets, and a miss does not clear an earlier success.
			if (roll < m_probability)
				m_conditionMet = true;
		}
	}

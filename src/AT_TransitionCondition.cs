/*
 * Base of the conditions that gate an animation-tree transition. The met flag holds for one frame:
 * PostProcess clears it unless a subclass keeps it.
 */
using System;
using UnityEngine;

	[Serializable]
	public class AT_TransitionCondition
	{
		public bool debug = false;
		public bool m_resetWhenFromStateNotCurrent = false;
		protected bool m_conditionMet = false;
		protected ConditionType m_conditionType;

		public bool IsConditionMet()
		{
			return m_conditionMet;
		}

		public virtual void Process(float timeDelta)
		{}

		public virtual void PostProcess(float timeDelta)
		{
			m_conditionMet = false;
		}

		public virtual void ResetCondition()
		{
			m_conditionMet = false;
		}
	}

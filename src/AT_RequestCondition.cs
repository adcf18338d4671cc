/*
 * A transition condition that becomes met when a received request equals m_request exactly.
 * Nothing here clears the met flag once it is set.
 */
using System;
using UnityEngine;

	[Serializable]
	public class AT_RequestCondition : AT_TransitionCondition
	{
		[SerializeField]
		public string m_request = string.Empty;
		
		/// <summary>
		/// Leaves m_conditionType unset, unlike the string overload, which marks it as kRequest.
		/// </summary>
		public AT_RequestCondition()
		{}
		
		public AT_RequestCondition(string request)
		{
			m_request = request;
			m_conditionType = ConditionType.kRequest;
		}
		
		public void SendRequest(string request)
		{
			if (debug)
				DebugUtils.Log("request received: " + request + " - desired: " + m_request);
			
			if (request == m_request)
			{
				if (debug)
					DebugUtils.Log("condition met");
				m_conditionMet = true;
			}
		}
		
		/// <summary>
		/// An empty override, so the met flag stays set until the condition is reset.
		/// </summary>
		public override void PostProcess(float timeDelta)
		{}
	}

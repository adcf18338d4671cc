/*
 * Links a from-state to a to-state and checks its conditions each frame while the from-state is
 * current. After Trigger it cross-fades the two states' local blend weights over m_transitionTime.
 * Process returns whether every condition holds. The fade advances only while the from-state is
 * Transitioning and the transition is firing. When the fade completes, all conditions are
 * force-reset and an optional end request is sent to the parent tree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class AT_StateTransition : AT_Node
	{
		public bool fireRequestOnTransitionEnd = false;
		public bool fireRequestOnTransitionStart = false;
		public bool debug = false;
		
		private float m_progress = 0.0f;
		public float Progress
		{
			get{return m_progress;}	
		}
		
		private bool valid = false;
		
		private bool m_firing = false;
		
		[SerializeField]
		public AT_State m_fromState;
		[SerializeField]
		public AT_State m_toState;
		public Vector2 m_startConnection = new Vector2();
		public Vector2 m_endConnection = new Vector2();
		
		public float m_transitionTime = 1f;
		
		public string transitionEndRequest = string.Empty;
		public string transitionStartRequest = string.Empty;
		
		public bool Firing
		{
			get{return m_firing;}	
		}
		
		[SerializeField]
		public List<AT_TransitionCondition> m_conditions = new List<AT_TransitionCondition>();
		
		public AT_StateTransition(AT_State fromState, AT_State toState)
		{
			m_fromState = fromState;
			m_toState = toState;
			NodeType = AT_NodeType.kTransition;
		}
		
		public void AddCondition(AT_TransitionCondition condition)
		{
			m_conditions.Add(condition);
		}
		
		public void RemoveCondition(AT_TransitionCondition condition)
		{
			m_conditions.Remove(condition);
		}
		
		public void MoveConditionUp(AT_TransitionCondition condition)
		{
			int pos = m_conditions.IndexOf(condition);
			// Clamping keeps the first item at index 0. An item not in the list gives IndexOf -1,
			// which clamps to 0, so it is inserted at the front.
			pos = Mathf.Clamp(pos - 1, 0, m_conditions.Count - 1);
			m_conditions.Remove(condition);
			m_conditions.Insert(pos, condition);
		}
		public void MoveConditionDown(AT_TransitionCondition condition)
		{
			int pos = m_conditions.IndexOf(condition);
			// For the last of three items, 2+1 clamps to 2; after Remove only two items remain, so
			// Insert at 2 appends and the item stays last.
			pos = Mathf.Clamp(pos + 1, 0, m_conditions.Count - 1);
			m_conditions.Remove(condition);
			m_conditions.Insert(pos, condition);
		}
		
		public void ReplaceCondition(AT_TransitionCondition oldCond, AT_TransitionCondition newCond)
		{
			// Inserting before removing puts the new condition at the old one's index, and Remove
			// then finds the old one just after it. An absent oldCond gives -1, and List.Insert
			// throws for a negative index.
			int pos = m_conditions.IndexOf(oldCond);
			m_conditions.Insert(pos, newCond);
			RemoveCondition(oldCond);
		}
		
		public bool Process( float timeDelta )
		{
			if (m_fromState == null)
			{
				return false;
			}
			// Conditions are evaluated only while the from-state is current; otherwise the
			// transition reports invalid.
			if (m_fromState.Current)
			{
				valid = AreConditionsMet(timeDelta);
				PostProcess(timeDelta);
			}
			else
			{
				if (m_fromState.Transitioning)
				{
					// While the from-state fades out, only conditions flagged
					// m_resetWhenFromStateNotCurrent are cleared.
					ResetConditions(false);
				}
				// Firing stays on until the from-state's weight is exactly zero.
				if (m_fromState.ActualBlendWeight == 0)
				{
					m_firing = false;
				}
				valid = false;
			}
			
			if (m_fromState.Transitioning && m_firing)
			{
				// Example: with m_transitionTime 0.5 and timeDelta 0.1, progress rises 0.2 per
				// frame and the fade ends after five frames. A zero transition time yields
				// infinity, which clamps to 1 and finishes in one frame.
				float timeIncrement = timeDelta / m_transitionTime;	
				m_progress += timeIncrement;
				m_progress = Mathf.Clamp(m_progress, 0f, 1f);
				
				// The two weights always sum to 1 during the fade.
				m_fromState.SetLocalBlendWeight(1f - m_progress);
				m_toState.SetLocalBlendWeight(m_progress);		
				
				if (m_progress >= 1f)
				{
					if (fireRequestOnTransitionEnd)
						m_ParentTree.SendExternalRequest(transitionEndRequest);
					m_progress = 0f;
					valid = false;
					m_firing = false;
					// A forced reset clears every condition, so they must all be met again before
					// the next firing.
					ResetConditions(true);
				}
			}
			else
			{
				// Any frame without an active fade sends progress back to 0, so an interrupted
				// fade restarts from the beginning.
				m_progress = 0.0f;
			}
			return valid;
		}
		
		public void Trigger()
		{
			m_firing = true;
			if (fireRequestOnTransitionStart)
			{
				m_ParentTree.SendExternalRequest(transitionStartRequest);
			}
		}
		
		private void PostProcess( float timeDelta )
		{
			if (m_conditions != null)
			{
				foreach (AT_TransitionCondition condition in m_conditions)
				{
					if (condition != null)
						condition.PostProcess(timeDelta);
				}
			}
		}
		
		public void ResetConditions(bool force)
		{
			if (m_conditions != null)
			{
				foreach (AT_TransitionCondition condition in m_conditions)
				{
					if (condition != null)
						if ((!force && condition.m_resetWhenFromStateNotCurrent) || force)
						{
							if (condition.debug)
								DebugUtils.Log(force + " - " + condition.m_resetWhenFromStateNotCurrent);
							condition.ResetCondition();
						}
				}
			}
		}
		
		private bool AreConditionsMet( float timeDelta )
		{
			// A null or empty list counts as met, so a transition with no conditions is valid on
			// every frame its from-state is current.
			bool allMet = true;
			
			if (m_conditions != null)
			{
				foreach (AT_TransitionCondition condition in m_conditions)
				{
					if (condition != null)
					{
						// After the first unmet condition, later ones are not processed this
						// frame, so a timed condition further down gathers no time then. List
						// order therefore matters.
						if (allMet)
						{
							condition.Process( timeDelta );
							if (!condition.IsConditionMet())
								allMet = false;
						}
					}
				}
			}
			return allMet;
		}
		
		public void SendRequest(string request)
		{
			// Requests reach request conditions only while the from-state is current; at other
			// times, its fade-out among them, they are dropped.
			if (m_fromState != null && m_fromState.Current)
			{
				foreach (AT_TransitionCondition condition in m_conditions)
				{
					AT_RequestCondition reqCondition = condition as AT_RequestCondition;
					if (reqCondition != null)
						reqCondition.SendRequest(request);
				}
			}
		}
	}

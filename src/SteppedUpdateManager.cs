/*
 * Groups callbacks into one SteppedCollection per registering Type, kept apart for the normal and
 * late update passes, and each frame asks every collection to run whatever is due. Registration
 * finds the type's index in a parallel type list and creates the collection on first use, so each
 * type list and its collection list must stay aligned index for index. Unregistering searches both
 * passes for the type. Collections are never removed, even when empty, and run in registration
 * order.
 */
using System;
using System.Collections.Generic;
using Stepped;
using UnityEngine;


public class SteppedUpdateManager : SingletonBehaviour<SteppedUpdateManager>
{
	/// <summary>
	/// _registeredCollectionsTypes[i] names the type whose functions live in
	/// _registeredCollections[i]; the two lists are only ever appended together, which keeps that
	/// pairing.
	/// </summary>
	private List<Type> _registeredCollectionsTypes = new List<Type>();
	private List<SteppedCollection> _registeredCollections = new List<SteppedCollection>();
	private List<Type> _registeredLateCollectionsTypes = new List<Type>();
	private List<SteppedCollection> _registeredLateCollections = new List<SteppedCollection>();

	public void RegisterSteppedUpdate(Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime=false)
	{
		RegisterSteppedFunction(type, function, framesBetweenUpdates, UpdateType.Update, useGameTime);
	}

	public void RegisterSteppedLateUpdate(Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime=false)
	{
		RegisterSteppedFunction(type, function, framesBetweenUpdates, UpdateType.LateUpdate, useGameTime);
	}

	private void RegisterSteppedFunction(Type type, SteppedUpdateFunction function, float framesBetweenUpdates, UpdateType updateType, bool useGameTime = false)
	{
		SteppedCollection steppedCollection = null;
		if (updateType==UpdateType.Update)
		{
			// A type seen before reuses its existing collection, so every function registered
			// under one type shares a single SteppedCollection per pass.
			int index = _registeredCollectionsTypes.IndexOf(type);
			if (index==-1)
			{
				_registeredCollectionsTypes.Add(type);
				_registeredCollections.Add(new SteppedCollection());
				index = _registeredCollections.Count - 1;
			}
			steppedCollection = _registeredCollections[index];
		}
		else
		{
			int index = _registeredLateCollectionsTypes.IndexOf(type);
			if (index==-1)
			{
				_registeredLateCollectionsTypes.Add(type);
				_registeredLateCollections.Add(new SteppedCollection());
				index = _registeredLateCollections.Count - 1;
			}
			steppedCollection = _registeredLateCollections[index];
		}
		// The frame interval and useGameTime travel with each function, so functions in one
		// collection may step at different rates.
		steppedCollection.Add(type, function, framesBetweenUpdates, useGameTime);
	}

	/// <summary>
	/// The caller does not say which pass the function was registered in, so both are searched, and
	/// a pass without this type is skipped.
	/// </summary>
	public void UnregisterSteppedUpdate(Type type, SteppedUpdateFunction function)
	{
		int index = _registeredCollectionsTypes.IndexOf(type);
		if (index!=-1)
		{
			_registeredCollections[index].RemoveFunction(function);
		}

		index = _registeredLateCollectionsTypes.IndexOf(type);
		if (index!=-1)
		{
			_registeredLateCollections[index].RemoveFunction(function);
		}
	}

	public void Update()
	{
		for (int i=0; i<_registeredCollections.Count; i++)
		{
			_registeredCollections[i].ExecuteSteppedUpdate();
		}
	}

	public void LateUpdate()
	{
		for (int i=0; i<_registeredLateCollections.Count; i++)
		{
			_registeredLateCollections[i].ExecuteSteppedUpdate();
		}
	}
}

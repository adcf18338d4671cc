// Stand-in for the Unity engine: finds and calls a script's messages by name, public or not, as
// Unity does for Update, SendMessage and the rest. A message that returns IEnumerator starts as a
// coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		internal enum Direction { Self, Children }

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		// The most derived method of that name; one taking argCount parameters first, else any of
		// at most one parameter.
		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (cache.TryGetValue(key, out MethodInfo found))
				return found;
			MethodInfo fallback = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int count = m.GetParameters().Length;
					if (count == argCount)
					{
						found = m;
						break;
					}
					if (count <= 1 && fallback == null)
						fallback = m;
				}
			}
			found = found ?? fallback;
			cache[key] = found;
			return found;
		}

		// Calls the message on one script; false when the script has no such method. A parameter that
		// is given no value takes its own default.
		internal static bool Call(MonoBehaviour target, string name, object value, bool hasValue)
		{
			MethodInfo method = Find(target.GetType(), name, hasValue ? 1 : 0);
			if (method == null)
				return false;
			object[] args = null;
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 1)
				args = new object[] { hasValue ? value : parameters[0].HasDefaultValue ? parameters[0].DefaultValue
					: (parameters[0].ParameterType.IsValueType ? Activator.CreateInstance(parameters[0].ParameterType) : null) };
			try
			{
				object result = method.Invoke(target, args);
				if (result is IEnumerator routine)
					target.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException)
			{
				Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": wrong argument type");
			}
			return true;
		}

		internal static void Send(GameObject target, string name, object value, SendMessageOptions options, Direction direction)
		{
			bool received = false;
			List<GameObject> receivers = new List<GameObject>();
			if (direction == Direction.Children)
				Collect(target, receivers);
			else
				receivers.Add(target);
			foreach (GameObject go in receivers)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed)
						received |= Call(mb, name, value, value != null);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			if (!go.activeInHierarchy)
				return;
			into.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
				Collect(child.gameObject, into);
		}
	}
}

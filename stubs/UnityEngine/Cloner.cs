// Stand-in for the Unity engine: Instantiate's copy. A GameObject is copied with its children and
// components; serialized fields are copied, and references to objects inside the copied hierarchy
// point at their copies, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null)
			{
				Object copy = (Object)New(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			Engine.BeginDefer();
			try
			{
				bool asset = Engine.buildingAsset;
				Engine.buildingAsset = false;
				GameObject root = CreateCopies(sourceObject, null, map);
				Engine.buildingAsset = asset;
				foreach (var pair in map)
					if (pair.Key is Component)
						CopyFields(pair.Key, pair.Value, map);
				root.name = sourceObject.name + "(Clone)";
				if (position.HasValue)
				{
					root.transform.position = position.Value;
					root.transform.rotation = rotation.Value;
				}
			}
			finally
			{
				Engine.EndDefer();
			}
			return map[original];
		}

		static GameObject CreateCopies(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.activeFlag = source.activeFlag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			var used = new HashSet<Component>();
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				// one that AddComponent already added for a RequireComponent of an earlier one
				Component made = copy.components.Find(x => x.GetType() == c.GetType() && !(x is Transform) && !used.Contains(x))
					?? Engine.AttachComponent(copy, c.GetType());
				used.Add(made);
				map[c] = made;
			}
			foreach (Transform child in source.transform.children)
				CreateCopies(child.gameObject, copy.transform, map);
			return copy;
		}

		static object New(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
			{
				bool engineType = type.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in type.GetFields(Fields))
				{
					if (field.IsNotSerialized || field.IsInitOnly)
						continue;
					if (!engineType && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
						continue;
					if (!engineType && !IsSerializable(field.FieldType))
						continue;
					field.SetValue(target, CopyValue(field.GetValue(source), map));
				}
			}
		}

		static bool IsSerializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				return true;
			// An array or List whose elements are themselves arrays or Lists passes this check and
			// is copied, while Unity's serializer skips fields of such nested types.
			if (type.IsArray)
				return IsSerializable(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(type.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(type))
				return false;
			return type.Assembly == typeof(Object).Assembly || type.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			// A null field stays null in the copy. Unity's serializer does not keep null in a
			// plain [Serializable] class field, so in Unity the copy gets a new instance with
			// default values.
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return value;
			if (value is Object obj)
				return map.TryGetValue(obj, out Object copy) ? copy : obj;
			Type type = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.Assembly != typeof(Object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))
			{
				// The copy keeps the value's own runtime type. Outside SerializeReference fields,
				// Unity's serializer stores a plain serializable class by the field's declared
				// type, so a derived instance in a base-typed field comes back as the base type.
				object copy = New(type);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}

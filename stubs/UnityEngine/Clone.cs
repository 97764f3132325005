// Plain stand-in of the engine's Instantiate (headless): copies what the engine serializes, remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Clone
	{
		private const int MaxDepth = 10;
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, bool> s_serializable = new Dictionary<Type, bool>();

		// Clones the original's whole object (children in order); Awake/OnEnable run on the copy once every field is copied.
		internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject source = original is Component component ? component.m_gameObject : original as GameObject;
			if (source is null || original.m_destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			GameObject root = CloneObject(source, map, sources);
			root.m_name = source.m_name + "(Clone)";
			foreach (Component s in sources)
				CopyComponent(s, (Component)map[s], map);

			Transform t = root.m_transform;
			if (parent is null) {
				Engine.SetScene(root, Engine.NewObjectScene);
				t.position = placed ? position : source.m_transform.position;
				t.rotation = placed ? rotation : source.m_transform.rotation;
			}
			else {
				t.m_parent = parent;
				parent.m_children.Add(t);
				Engine.SetScene(root, parent.m_gameObject.m_scene);
				if (placed) {
					t.position = position;
					t.rotation = rotation;
				}
			}
			if (root.activeInHierarchy)
				Engine.Activate(root);
			return original is GameObject ? (T)(Object)root : (T)map[original];
		}

		// Builds the copy as an asset so nothing sees it before it is complete.
		private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject go = new GameObject(source.m_name, Engine.Asset);
			go.m_activeSelf = source.m_activeSelf;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			Transform from = source.m_transform, to = go.m_transform;
			to.m_localPosition = from.m_localPosition;
			to.m_localRotation = from.m_localRotation;
			to.m_localScale = from.m_localScale;
			map[source] = go;
			map[from] = to;

			foreach (Component c in source.m_components) {
				if (c is Transform || c.m_destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				if (c is Behaviour behaviour)
					((Behaviour)copy).m_enabled = behaviour.m_enabled;
				map[c] = copy;
				sources.Add(c);
			}
			foreach (Transform child in from.m_children) {
				Transform childCopy = CloneObject(child.m_gameObject, map, sources).m_transform;
				childCopy.m_parent = to;
				to.m_children.Add(childCopy);
			}
			return go;
		}

		private static void CopyComponent(Component source, Component copy, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyFields(t, source, copy, map, 0);
		}

		private static void CopyFields(Type type, object source, object copy, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo field in Fields(type))
				field.SetValue(copy, CopyValue(field.GetValue(source), field.FieldType, map, depth));
		}

		// Serialized fields declared by the type: public or [SerializeField] ones of script types,
		// every field of the engine's own types; never static, readonly or [NonSerialized].
		private static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			if (s_fields.TryGetValue(type, out fields))
				return fields;
			bool engineType = type.Assembly == typeof(Object).Assembly;
			List<FieldInfo> found = new List<FieldInfo>();
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType))
					continue;
				if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
					found.Add(f);
			}
			return s_fields[type] = found.ToArray();
		}

		private static bool IsSerializable(Type type)
		{
			bool result;
			if (s_serializable.TryGetValue(type, out result))
				return result;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				result = true;
			else if (type.IsArray)
				result = type.GetArrayRank() == 1 && IsElement(type.GetElementType());
			else if (IsList(type))
				result = IsElement(type.GetGenericArguments()[0]);
			else if (type.Namespace != null && type.Namespace.StartsWith("System") || typeof(Delegate).IsAssignableFrom(type))
				result = false;
			else if (type.IsValueType)
				result = type.Assembly == typeof(Object).Assembly || type.IsSerializable;
			else
				result = type.IsClass && !type.IsAbstract && type.IsSerializable;
			return s_serializable[type] = result;
		}

		private static bool IsElement(Type type)
		{
			return !type.IsArray && !IsList(type) && IsSerializable(type);
		}

		private static bool IsList(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		// References to objects inside the copy point at their copies; lists, arrays and [Serializable] classes are copied deep;
		// a missing list, array or class becomes an empty one, as the engine's serializer makes it.
		private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type)) {
				Object copy;
				return value is Object obj && map.TryGetValue(obj, out copy) ? copy : value;
			}
			// A value type is returned as it is, so a [Serializable] struct's own list, array or
			// object-reference fields are neither copied deep nor remapped to the copy in this
			// stub, unlike Unity, which serializes such a struct field by field.
			if (type.IsValueType || type == typeof(string))
				return value;
			if (type.IsArray) {
				Type element = type.GetElementType();
				Array from = (Array)value;
				Array array = Array.CreateInstance(element, from == null ? 0 : from.Length);
				for (int i = 0; i < array.Length; i++)
					array.SetValue(CopyValue(from.GetValue(i), element, map, depth), i);
				return array;
			}
			if (IsList(type)) {
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				if (value != null) {
					foreach (object item in (IList)value)
						list.Add(CopyValue(item, element, map, depth));
				}
				return list;
			}
			if (depth >= MaxDepth)
				return null;
			object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			if (value != null) {
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					CopyFields(t, value, instance, map, depth + 1);
			}
			return instance;
		}
	}
}

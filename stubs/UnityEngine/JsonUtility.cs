// Stand-in for the Unity engine: JsonUtility through Newtonsoft.Json, writing the fields Unity's serializer writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public static class JsonUtility {
	static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
		ContractResolver = new Fields(), ObjectCreationHandling = ObjectCreationHandling.Replace };

	public static string ToJson(object obj) => ToJson(obj, false);
	public static string ToJson(object obj, bool prettyPrint) {
		if (obj == null) return "";
		StringWriter sw = new StringWriter();
		using (JsonTextWriter w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
			JsonSerializer.Create(settings).Serialize(w, obj);
		return sw.ToString();
	}

	public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

	// Public and [SerializeField] instance fields, base class first; no properties, static, readonly or [NonSerialized] fields.
	class Fields : DefaultContractResolver {
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms) {
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
			List<JsonProperty> list = new List<JsonProperty>();
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Storable(f.FieldType)) continue;
					JsonProperty p = CreateProperty(f, ms);
					p.Readable = p.Writable = true;
					p.ValueProvider = new NullAsEmpty(p.ValueProvider, f.FieldType);
					list.Add(p);
				}
			return list;
		}
	}

	static bool Storable(Type t) {
		if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
		if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
		// Fields holding UnityEngine.Object references are left out here; Unity writes such a
		// field as an object carrying its instance ID.
		if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract) return false;
		if (t.IsValueType && t.Namespace == "UnityEngine") return true;
		return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
	}
	static bool Element(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Storable(t);

	// Unity writes no nulls: a null string is "", a null array or list is empty, a null object has its defaults; so too inside arrays and lists.
	static object Fill(object v, Type t) {
		if (v == null) return t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);
		Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		if (e == null || e.IsValueType) return v;
		IList l = (IList)v, c = t.IsArray ? Array.CreateInstance(e, l.Count) : (IList)Activator.CreateInstance(t);
		for (int i = 0; i < l.Count; i++) if (t.IsArray) c[i] = Fill(l[i], e); else c.Add(Fill(l[i], e));
		return c;
	}

	class NullAsEmpty : IValueProvider {
		readonly IValueProvider inner;
		readonly Type type;
		public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
		public void SetValue(object target, object value) => inner.SetValue(target, value);
		public object GetValue(object target) => Fill(inner.GetValue(target), type);
	}
}
}

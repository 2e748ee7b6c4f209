// Stand-in for TNet's Serialization helpers: compact ints, tagged objects, and value conversion.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace TNet
{
/// <summary>
/// Binary encoding of values and the conversions DataNode relies on.
/// </summary>

static public class Serialization
{
	static CultureInfo mInv = CultureInfo.InvariantCulture;

	/// <summary>
	/// Write an integer using as few bytes as possible (7 bits per byte).
	/// </summary>

	static public void WriteInt (BinaryWriter bw, int val)
	{
		uint v = (uint)val;

		while (v >= 0x80)
		{
			bw.Write((byte)(v | 0x80));
			v >>= 7;
		}
		bw.Write((byte)v);
	}

	/// <summary>
	/// Read an integer written by WriteInt.
	/// </summary>

	static public int ReadInt (BinaryReader br)
	{
		uint v = 0;
		int shift = 0;

		for (;;)
		{
			byte b = br.ReadByte();
			v |= (uint)(b & 0x7F) << shift;
			if ((b & 0x80) == 0) break;
			shift += 7;
		}
		return (int)v;
	}

	/// <summary>
	/// Write any supported object with a leading type tag.
	/// </summary>

	static public void WriteObject (BinaryWriter bw, object obj)
	{
		if (obj == null) { bw.Write((byte)0); return; }

		Type t = obj.GetType();

		if (obj is bool) { bw.Write((byte)1); bw.Write((bool)obj); }
		else if (obj is byte) { bw.Write((byte)2); bw.Write((byte)obj); }
		else if (obj is short) { bw.Write((byte)3); bw.Write((short)obj); }
		else if (obj is ushort) { bw.Write((byte)4); bw.Write((ushort)obj); }
		else if (obj is int) { bw.Write((byte)5); bw.Write((int)obj); }
		else if (obj is uint) { bw.Write((byte)6); bw.Write((uint)obj); }
		else if (obj is long) { bw.Write((byte)7); bw.Write((long)obj); }
		else if (obj is ulong) { bw.Write((byte)8); bw.Write((ulong)obj); }
		else if (obj is float) { bw.Write((byte)9); bw.Write((float)obj); }
		else if (obj is double) { bw.Write((byte)10); bw.Write((double)obj); }
		else if (obj is string) { bw.Write((byte)11); bw.Write((string)obj); }
		else if (obj is char) { bw.Write((byte)12); bw.Write((char)obj); }
		else if (obj is DataNode) { bw.Write((byte)13); ((DataNode)obj).WriteNode(bw); }
		else if (t.IsEnum) { bw.Write((byte)14); bw.Write(TypeName(t)); bw.Write(Convert.ToInt64(obj)); }
		else if (obj is IBinarySerializable)
		{
			bw.Write((byte)18);
			bw.Write(TypeName(t));
			((IBinarySerializable)obj).Serialize(bw);
		}
		else if (obj is IDataNodeSerializable)
		{
			bw.Write((byte)19);
			bw.Write(TypeName(t));
			DataNode node = new DataNode(t.Name);
			((IDataNodeSerializable)obj).Serialize(node);
			node.WriteNode(bw);
		}
		else if (obj is IEnumerable && (t.IsArray || IsListType(t)))
		{
			bw.Write((byte)16);
			bw.Write(TypeName(t));
			int count = 0;
			foreach (object o in (IEnumerable)obj) ++count;
			WriteInt(bw, count);
			foreach (object o in (IEnumerable)obj) WriteObject(bw, o);
		}
		else
		{
			// Any other object: its instance fields in declaration order
			bw.Write((byte)20);
			bw.Write(TypeName(t));
			FieldInfo[] fields = GetFields(t);
			for (int i = 0; i < fields.Length; ++i) WriteObject(bw, fields[i].GetValue(obj));
		}
	}

	/// <summary>
	/// Read an object written by WriteObject.
	/// </summary>

	static public object ReadObject (BinaryReader br)
	{
		byte tag = br.ReadByte();

		switch (tag)
		{
			case 0: return null;
			case 1: return br.ReadBoolean();
			case 2: return br.ReadByte();
			case 3: return br.ReadInt16();
			case 4: return br.ReadUInt16();
			case 5: return br.ReadInt32();
			case 6: return br.ReadUInt32();
			case 7: return br.ReadInt64();
			case 8: return br.ReadUInt64();
			case 9: return br.ReadSingle();
			case 10: return br.ReadDouble();
			case 11: return br.ReadString();
			case 12: return br.ReadChar();
			case 13: return DataNode.ReadNode(br);
			case 14:
			{
				Type t = UnityTools.GetType(br.ReadString());
				long v = br.ReadInt64();
				return (t != null) ? Enum.ToObject(t, v) : (object)v;
			}
			case 16:
			{
				Type t = UnityTools.GetType(br.ReadString());
				int count = ReadInt(br);
				Type elem = ElementType(t);
				object[] items = new object[count];
				for (int i = 0; i < count; ++i) items[i] = ConvertValue(ReadObject(br), elem);
				return MakeCollection(t, elem, items);
			}
			case 18:
			{
				Type t = UnityTools.GetType(br.ReadString());
				IBinarySerializable o = (IBinarySerializable)Create(t);
				o.Deserialize(br);
				return o;
			}
			case 19:
			{
				Type t = UnityTools.GetType(br.ReadString());
				DataNode node = DataNode.ReadNode(br);
				IDataNodeSerializable o = (IDataNodeSerializable)Create(t);
				o.Deserialize(node);
				return o;
			}
			case 20:
			{
				Type t = UnityTools.GetType(br.ReadString());
				object o = Create(t);
				FieldInfo[] fields = GetFields(t);
				for (int i = 0; i < fields.Length; ++i) fields[i].SetValue(o, ConvertValue(ReadObject(br), fields[i].FieldType));
				return o;
			}
		}
		throw new InvalidDataException("Unknown serialized type tag " + tag);
	}

	/// <summary>
	/// Read an object written by WriteObject and convert it to T.
	/// </summary>

	static public T ReadObject<T> (BinaryReader br)
	{
		object o = ConvertValue(ReadObject(br), typeof(T));
		return (o is T) ? (T)o : default(T);
	}

	/// <summary>
	/// New instance of the type: its parameterless constructor (private too), else an uninitialized one.
	/// </summary>

	static internal object Create (Type t)
	{
		if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			return Activator.CreateInstance(t, true);
		return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
	}

	static FieldInfo[] GetFields (Type t)
	{
		FieldInfo[] all = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		System.Collections.Generic.List<FieldInfo> list = new System.Collections.Generic.List<FieldInfo>();
		foreach (FieldInfo f in all) if (!f.IsNotSerialized) list.Add(f);
		return list.ToArray();
	}

	/// <summary>
	/// Whether the type is TNet.List or System.Collections.Generic.List.
	/// </summary>

	static internal bool IsListType (Type t)
	{
		if (!t.IsGenericType) return false;
		Type d = t.GetGenericTypeDefinition();
		return d == typeof(List<>) || d == typeof(System.Collections.Generic.List<>);
	}

	/// <summary>
	/// Element type of an array or list type.
	/// </summary>

	static internal Type ElementType (Type t)
	{
		if (t.IsArray) return t.GetElementType();
		return t.GetGenericArguments()[0];
	}

	/// <summary>
	/// Build an array or list of the specified type from the items.
	/// </summary>

	static internal object MakeCollection (Type t, Type elem, object[] items)
	{
		if (t.IsArray)
		{
			Array arr = Array.CreateInstance(elem, items.Length);
			for (int i = 0; i < items.Length; ++i) arr.SetValue(items[i], i);
			return arr;
		}
		object list = Activator.CreateInstance(t);
		MethodInfo add = t.GetMethod("Add", new Type[] { elem });
		for (int i = 0; i < items.Length; ++i) add.Invoke(list, new object[] { items[i] });
		return list;
	}

	/// <summary>
	/// Name of the type as written to files: C# aliases, "T[]", "List<T>", short names for engine types.
	/// </summary>

	static public string TypeName (Type t)
	{
		if (t == typeof(int)) return "int";
		if (t == typeof(float)) return "float";
		if (t == typeof(string)) return "string";
		if (t == typeof(bool)) return "bool";
		if (t == typeof(byte)) return "byte";
		if (t == typeof(short)) return "short";
		if (t == typeof(ushort)) return "ushort";
		if (t == typeof(uint)) return "uint";
		if (t == typeof(long)) return "long";
		if (t == typeof(ulong)) return "ulong";
		if (t == typeof(double)) return "double";
		if (t == typeof(char)) return "char";
		if (t == typeof(object)) return "object";
		if (t.IsArray) return TypeName(t.GetElementType()) + "[]";

		if (t.IsGenericType)
		{
			Type d = t.GetGenericTypeDefinition();
			string n = d.FullName;
			n = n.Substring(0, n.IndexOf('`'));
			if (d == typeof(List<>)) n = "List";
			Type[] args = t.GetGenericArguments();
			StringBuilder sb = new StringBuilder(n);
			sb.Append('<');
			for (int i = 0; i < args.Length; ++i) { if (i > 0) sb.Append(','); sb.Append(TypeName(args[i])); }
			sb.Append('>');
			return sb.ToString();
		}
		if (t.Namespace == "UnityEngine") return t.Name;
		return t.FullName;
	}

	/// <summary>
	/// Convert a value to the requested type: casts, parsing of text, numeric conversions,
	/// conversion operators, enums, arrays and lists. Returns null when it can't be done.
	/// </summary>

	static public object ConvertValue (object v, Type t)
	{
		if (v == null || t == null || t == typeof(object) || t.IsInstanceOfType(v)) return v;
		if (v is string) return ParseText((string)v, t);

		try
		{
			if (t.IsEnum)
			{
				if (v is IConvertible) return Enum.ToObject(t, Convert.ToInt64(v, mInv));
				return null;
			}

			if (t == typeof(string)) return Convert.ToString(v, mInv);

			Type vt = v.GetType();
			MethodInfo op = FindOperator(vt, vt, t) ?? FindOperator(t, vt, t);
			if (op != null) return op.Invoke(null, new object[] { v });

			if (v is IConvertible && (t.IsPrimitive || t == typeof(decimal)))
			{
				if (vt.IsEnum) v = Convert.ToInt64(v);
				return Convert.ChangeType(v, t, mInv);
			}

			// Values with a conversion operator to a number (e.g. obscured ints)
			if (t.IsPrimitive)
			{
				MethodInfo[] ms = vt.GetMethods(BindingFlags.Public | BindingFlags.Static);

				foreach (MethodInfo m in ms)
				{
					if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType.IsPrimitive &&
						m.GetParameters()[0].ParameterType == vt)
						return Convert.ChangeType(m.Invoke(null, new object[] { v }), t, mInv);
				}
			}

			if ((t.IsArray || IsListType(t)) && v is IEnumerable)
			{
				Type elem = ElementType(t);
				System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();
				foreach (object o in (IEnumerable)v) items.Add(ConvertValue(o, elem));
				return MakeCollection(t, elem, items.ToArray());
			}

			if (v is DataNode && typeof(IDataNodeSerializable).IsAssignableFrom(t))
				return ((DataNode)v).Get(t);
		}
		catch (Exception) { }
		return null;
	}

	static MethodInfo FindOperator (Type owner, Type from, Type to)
	{
		foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
			}
		}
		return null;
	}

	/// <summary>
	/// Parse a text literal ("quoted", true/false, numbers, Type(args...)) into the requested type,
	/// or guess the type when none is given.
	/// </summary>

	static public object ParseText (string s, Type t)
	{
		if (s == null) return null;
		s = s.Trim();

		if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
		{
			string u = Unescape(s.Substring(1, s.Length - 2));
			return (t == null || t == typeof(string) || t == typeof(object)) ? u : ParseText(u, t);
		}

		if (t == typeof(string) || t == typeof(object)) return s;

		try
		{
			if (t == typeof(bool))
			{
				if (s == "1") return true;
				if (s == "0") return false;
				return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
			}
			if (t != null && t.IsEnum)
			{
				long l;
				if (long.TryParse(s, NumberStyles.Integer, mInv, out l)) return Enum.ToObject(t, l);
				return Enum.Parse(t, s, true);
			}

			if (t != null && (t.IsPrimitive || t == typeof(decimal)))
			{
				string n = s.TrimEnd('f', 'F');
				long l;
				if (long.TryParse(n, NumberStyles.Integer, mInv, out l)) return Convert.ChangeType(l, t, mInv);
				return Convert.ChangeType(double.Parse(n, NumberStyles.Float, mInv), t, mInv);
			}

			// Type(arg, arg, ...) form
			int p = s.IndexOf('(');

			if (p > 0 && s[s.Length - 1] == ')')
			{
				Type ct = UnityTools.GetType(s.Substring(0, p).Trim());

				if (ct != null)
				{
					object o = Construct(ct, SplitArgs(s.Substring(p + 1, s.Length - p - 2)));
					return (t == null) ? o : ConvertValue(o, t);
				}
			}

			if (t == null)
			{
				if (s == "true") return true;
				if (s == "false") return false;
				int i;
				if (int.TryParse(s, NumberStyles.Integer, mInv, out i)) return i;
				long l;
				if (long.TryParse(s, NumberStyles.Integer, mInv, out l)) return l;
				string n = s.EndsWith("f") ? s.Substring(0, s.Length - 1) : s;
				float f;
				if (n.Length > 0 && (char.IsDigit(n[0]) || n[0] == '-' || n[0] == '.') &&
					float.TryParse(n, NumberStyles.Float, mInv, out f)) return f;
				return s;
			}

			object g = ParseText(s, null);
			return (g is string) ? null : ConvertValue(g, t);
		}
		catch (Exception) { return null; }
	}

	/// <summary>
	/// Build an object from text arguments: arrays and lists take the items, other types the
	/// constructor with that many arguments (or the fields in order).
	/// </summary>

	static object Construct (Type t, string[] args)
	{
		if (t.IsArray || IsListType(t))
		{
			Type elem = ElementType(t);
			object[] items = new object[args.Length];
			for (int i = 0; i < args.Length; ++i) items[i] = ParseText(args[i], elem);
			return MakeCollection(t, elem, items);
		}

		foreach (ConstructorInfo ci in t.GetConstructors())
		{
			ParameterInfo[] ps = ci.GetParameters();
			if (ps.Length != args.Length) continue;
			object[] vals = new object[ps.Length];
			bool ok = true;

			for (int i = 0; i < ps.Length; ++i)
			{
				vals[i] = ParseText(args[i], ps[i].ParameterType);
				if (vals[i] == null && ps[i].ParameterType.IsValueType) { ok = false; break; }
			}
			if (ok) return ci.Invoke(vals);
		}

		object o = Create(t);
		FieldInfo[] fields = GetFields(t);
		for (int i = 0; i < fields.Length && i < args.Length; ++i)
			fields[i].SetValue(o, ParseText(args[i], fields[i].FieldType));
		return o;
	}

	/// <summary>
	/// Split a comma-separated argument list, respecting quotes and parentheses.
	/// </summary>

	static string[] SplitArgs (string s)
	{
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
		if (s.Trim().Length == 0) return list.ToArray();
		int depth = 0, start = 0;
		bool quoted = false;

		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];
			if (c == '\\' && quoted) { ++i; continue; }
			if (c == '"') quoted = !quoted;
			else if (!quoted && c == '(') ++depth;
			else if (!quoted && c == ')') --depth;
			else if (!quoted && depth == 0 && c == ',') { list.Add(s.Substring(start, i - start).Trim()); start = i + 1; }
		}
		list.Add(s.Substring(start).Trim());
		return list.ToArray();
	}

	/// <summary>
	/// Text form of a value as written by DataNode (strings quoted, structs as Type(fields)).
	/// </summary>

	static public string FormatText (object v)
	{
		if (v == null) return "";
		if (v is string) return "\"" + Escape((string)v) + "\"";
		if (v is bool) return ((bool)v) ? "true" : "false";

		if (v is float || v is double)
		{
			string s = Convert.ToDouble(v).ToString("R", mInv);
			if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('N') < 0 && s.IndexOf('I') < 0) s += ".0";
			return s;
		}

		Type t = v.GetType();
		if (t.IsEnum) return v.ToString();
		if (v is IConvertible) return Convert.ToString(v, mInv);

		if (t.IsValueType)
		{
			FieldInfo[] fields = GetFields(t);
			StringBuilder sb = new StringBuilder(TypeName(t));
			sb.Append('(');
			for (int i = 0; i < fields.Length; ++i) { if (i > 0) sb.Append(", "); sb.Append(FormatText(fields[i].GetValue(v))); }
			sb.Append(')');
			return sb.ToString();
		}
		return "\"" + Escape(v.ToString()) + "\"";
	}

	static string Escape (string s)
	{
		return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
	}

	static string Unescape (string s)
	{
		if (s.IndexOf('\\') < 0) return s;
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];

			if (c == '\\' && i + 1 < s.Length)
			{
				c = s[++i];
				if (c == 'n') c = '\n';
				else if (c == 'r') c = '\r';
				else if (c == 't') c = '\t';
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
}

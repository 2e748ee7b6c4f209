// Stand-in for TNet's DataNode: a named value with child nodes, read and written as indented text or binary.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace TNet
{
/// <summary>
/// Tree of named values. Text form: "Name = value" lines, children one tab deeper, "//" comments;
/// values stay as text until a type is asked for. Arrays are a "type[]" header followed by one
/// indented line per item. Binary form starts with a 4-byte marker.
/// </summary>

[Serializable]
public class DataNode
{
	static byte[] mMarker = new byte[] { 0, (byte)'D', (byte)'N', 1 };

	/// <summary>
	/// Name of the node.
	/// </summary>

	public string name;

	/// <summary>
	/// Child nodes (names may repeat).
	/// </summary>

	public List<DataNode> children = new List<DataNode>();

	object mValue;
	string mText;

	public DataNode () { }
	public DataNode (string name) { this.name = name; }
	public DataNode (string name, object value) { this.name = name; this.value = value; }

	/// <summary>
	/// Node's value. Text read from a file is resolved by guessing its type on first access.
	/// </summary>

	public object value
	{
		get
		{
			if (mText != null) ResolveValue();
			return mValue;
		}
		set
		{
			mText = null;
			mValue = value;
		}
	}

	/// <summary>
	/// Whether the node has a value or children.
	/// </summary>

	public bool isSerializable { get { return value != null || children.size > 0; } }

	/// <summary>
	/// Turn unresolved text into a value of the specified type (or a guessed one). Returns whether a value exists.
	/// </summary>

	public bool ResolveValue (Type type = null)
	{
		if (mText == null) return mValue != null;
		string text = mText;
		mText = null;

		if (text.EndsWith("[]") || (text.EndsWith(">") && text.IndexOf('<') > 0))
		{
			Type t = UnityTools.GetType(text);

			if (t != null && (t.IsArray || Serialization.IsListType(t)))
			{
				mValue = ItemsFromChildren(t);
				children.Clear();
				return true;
			}
		}

		mValue = (type != null) ? Serialization.ParseText(text, type) : null;
		if (mValue == null) mValue = Serialization.ParseText(text, null);
		return mValue != null;
	}

	object ItemsFromChildren (Type t)
	{
		Type elem = Serialization.ElementType(t);
		object[] items = new object[children.size];

		for (int i = 0; i < children.size; ++i)
		{
			DataNode c = children[i];
			items[i] = (c.mText != null || c.mValue != null || c.children.size > 0) ? c.Get(elem) : Serialization.ParseText(c.name, elem);
		}
		return Serialization.MakeCollection(t, elem, items);
	}

	/// <summary>
	/// Value converted to the specified type, or null.
	/// </summary>

	public object Get (Type type)
	{
		object v = mValue;

		if (mText != null)
		{
			string text = mText;

			if (text.EndsWith("[]") || (text.EndsWith(">") && text.IndexOf('<') > 0))
			{
				Type at = UnityTools.GetType(text);
				if (at != null && (at.IsArray || Serialization.IsListType(at))) v = ItemsFromChildren(at);
				else v = text;
			}
			else
			{
				v = Serialization.ParseText(text, type);
				if (v != null) return v;
				v = Serialization.ParseText(text, null);
			}
		}

		if (v != null && type.IsInstanceOfType(v)) return v;

		if (typeof(IDataNodeSerializable).IsAssignableFrom(type) && (v != null || children.size > 0))
		{
			IDataNodeSerializable o = (IDataNodeSerializable)Serialization.Create(type);
			o.Deserialize(this);
			return o;
		}

		object c = Serialization.ConvertValue(v, type);

		// A plain class built from the children by field name
		if (c == null && children.size > 0 && type.IsClass && type != typeof(string) && !type.IsArray && !Serialization.IsListType(type))
		{
			object o = Serialization.Create(type);

			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				DataNode child = GetChild(f.Name);
				if (child == null) continue;
				object fv = child.Get(f.FieldType);
				if (fv != null) f.SetValue(o, fv);
			}
			return o;
		}
		return c;
	}

	/// <summary>
	/// Value converted to T (default if missing or not convertible).
	/// </summary>

	public T Get<T> ()
	{
		object v = Get(typeof(T));
		return (v is T) ? (T)v : default(T);
	}

	/// <summary>
	/// Value converted to T, or 'def' if there is no value or it can't be converted.
	/// </summary>

	public T Get<T> (T def)
	{
		object v = Get(typeof(T));
		return (v is T) ? (T)v : def;
	}

	/// <summary>
	/// First child with the specified name, or null.
	/// </summary>

	public DataNode GetChild (string name)
	{
		for (int i = 0; i < children.size; ++i)
			if (children[i].name == name) return children[i];
		return null;
	}

	/// <summary>
	/// First child with the specified name, created if missing and 'createIfMissing' is set.
	/// </summary>

	public DataNode GetChild (string name, bool createIfMissing)
	{
		DataNode node = GetChild(name);
		if (node == null && createIfMissing) node = AddChild(name);
		return node;
	}

	/// <summary>
	/// Value of the named child converted to T (default if missing).
	/// </summary>

	public T GetChild<T> (string name)
	{
		DataNode node = GetChild(name);
		return (node != null) ? node.Get<T>() : default(T);
	}

	/// <summary>
	/// Value of the named child converted to T; 'def' if the child is missing.
	/// </summary>

	public T GetChild<T> (string name, T def)
	{
		DataNode node = GetChild(name);
		return (node != null) ? node.Get<T>(def) : def;
	}

	/// <summary>
	/// Set the value of the named child, creating it if needed.
	/// </summary>

	public DataNode SetChild (string name, object value)
	{
		DataNode node = GetChild(name);
		if (node == null) node = AddChild(name);
		node.value = value;
		return node;
	}

	/// <summary>
	/// Add a new unnamed child.
	/// </summary>

	public DataNode AddChild () { return AddChild(null, null); }

	/// <summary>
	/// Add a new child with the specified name.
	/// </summary>

	public DataNode AddChild (string name) { return AddChild(name, null); }

	/// <summary>
	/// Add a new child with the specified name and value (no uniqueness check).
	/// </summary>

	public DataNode AddChild (string name, object value)
	{
		DataNode node = new DataNode(name, value);
		children.Add(node);
		return node;
	}

	/// <summary>
	/// Add the child only if no child with that name exists; returns the existing or new child.
	/// </summary>

	public DataNode AddMissingChild (string name, object value)
	{
		DataNode node = GetChild(name);
		if (node != null) return node;
		return AddChild(name, value);
	}

	/// <summary>
	/// Remove the first child with the specified name. Returns whether one was removed.
	/// </summary>

	public bool RemoveChild (string name)
	{
		for (int i = 0; i < children.size; ++i)
		{
			if (children[i].name == name)
			{
				children.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Node at the specified '/'-separated path, or null.
	/// </summary>

	public DataNode GetHierarchy (string path)
	{
		DataNode node = this;
		string[] names = path.Replace("\\", "/").Split('/');

		for (int i = 0; i < names.Length && node != null; ++i)
			if (names[i].Length > 0) node = node.GetChild(names[i]);
		return node;
	}

	/// <summary>
	/// Set the value at the specified '/'-separated path, creating nodes as needed. A null value removes the node.
	/// </summary>

	public DataNode SetHierarchy (string path, object value)
	{
		DataNode node = this;
		DataNode parent = null;
		string[] names = path.Replace("\\", "/").Split('/');

		for (int i = 0; i < names.Length; ++i)
		{
			if (names[i].Length == 0) continue;
			parent = node;
			node = node.GetChild(names[i], value != null);
			if (node == null) return null;
		}

		if (value == null)
		{
			if (parent != null) parent.children.Remove(node);
			return null;
		}
		node.value = value;
		return node;
	}

	/// <summary>
	/// Remove all children and the value.
	/// </summary>

	public void Clear ()
	{
		mValue = null;
		mText = null;
		children.Clear();
	}

	/// <summary>
	/// Copy of this node and all its children (values are shared).
	/// </summary>

	public DataNode Clone ()
	{
		DataNode copy = new DataNode(name);
		copy.mValue = mValue;
		copy.mText = mText;
		for (int i = 0; i < children.size; ++i) copy.children.Add(children[i].Clone());
		return copy;
	}

	/// <summary>
	/// Merge the other node's children into this one: missing children are added; with 'replaceExisting'
	/// values of existing ones are replaced. Returns true only if an existing value was replaced by a different one.
	/// </summary>

	public bool Merge (DataNode other, bool replaceExisting = true)
	{
		if (other == null) return false;
		bool changed = false;

		for (int i = 0; i < other.children.size; ++i)
		{
			DataNode src = other.children[i];
			DataNode dst = GetChild(src.name);

			if (dst == null)
			{
				children.Add(src.Clone());
				continue;
			}

			object sv = src.mText ?? src.mValue;

			if (sv != null && replaceExisting)
			{
				object dv = dst.mText ?? dst.mValue;
				if (dv != null && !dv.Equals(sv)) changed = true;
				dst.mText = src.mText;
				dst.mValue = src.mValue;
			}
			if (dst.Merge(src, replaceExisting)) changed = true;
		}
		return changed;
	}

	#region Binary form

	/// <summary>
	/// Write the node and its children in binary form (the compression flag is ignored).
	/// </summary>

	public void Write (BinaryWriter writer, bool compressed = false)
	{
		writer.Write(mMarker);
		WriteNode(writer);
	}

	internal void WriteNode (BinaryWriter bw)
	{
		if (mText != null) ResolveValue();
		bw.Write(name ?? "");
		Serialization.WriteObject(bw, mValue);
		Serialization.WriteInt(bw, children.size);
		for (int i = 0; i < children.size; ++i) children[i].WriteNode(bw);
	}

	static internal DataNode ReadNode (BinaryReader br)
	{
		DataNode node = new DataNode(br.ReadString());
		node.mValue = Serialization.ReadObject(br);
		int count = Serialization.ReadInt(br);
		for (int i = 0; i < count; ++i) node.children.Add(ReadNode(br));
		return node;
	}

	#endregion
	#region Text form

	/// <summary>
	/// Write the node in text form, indented by 'tab' tabs; children one tab deeper.
	/// </summary>

	public void Write (StreamWriter writer, int tab = 0)
	{
		WriteText(writer, tab);
		writer.Flush();
	}

	void WriteText (TextWriter writer, int tab)
	{
		writer.Write(new string('\t', tab));
		writer.Write(name ?? "");
		object v = mValue;

		if (mText != null)
		{
			writer.Write(" = ");
			writer.Write(mText);
		}
		else if (v != null)
		{
			Type t = v.GetType();
			writer.Write(" = ");

			if (v is IDataNodeSerializable)
			{
				writer.Write(Serialization.TypeName(t));
				writer.Write('\n');
				DataNode tmp = new DataNode(name);
				((IDataNodeSerializable)v).Serialize(tmp);
				for (int i = 0; i < tmp.children.size; ++i) tmp.children[i].WriteText(writer, tab + 1);
			}
			else if (!(v is string) && v is IEnumerable && (t.IsArray || Serialization.IsListType(t)))
			{
				writer.Write(Serialization.TypeName(t));
				writer.Write('\n');

				foreach (object o in (IEnumerable)v)
				{
					DataNode item = new DataNode("", o);
					if (o is IDataNodeSerializable || (o is IEnumerable && !(o is string))) item.WriteText(writer, tab + 1);
					else { writer.Write(new string('\t', tab + 1)); writer.Write(Serialization.FormatText(o)); writer.Write('\n'); }
				}
			}
			else
			{
				writer.Write(Serialization.FormatText(v));
				writer.Write('\n');
			}
			for (int i = 0; i < children.size; ++i) children[i].WriteText(writer, tab + 1);
			return;
		}
		writer.Write('\n');
		for (int i = 0; i < children.size; ++i) children[i].WriteText(writer, tab + 1);
	}

	/// <summary>
	/// The node in text form.
	/// </summary>

	public override string ToString ()
	{
		StringWriter sw = new StringWriter();
		WriteText(sw, 0);
		return sw.ToString();
	}

	#endregion

	/// <summary>
	/// Read a node from bytes: binary when they start with the binary marker, text otherwise.
	/// Null if there are fewer than 4 bytes or nothing could be read.
	/// </summary>

	static public DataNode Read (byte[] data)
	{
		if (data == null || data.Length < 4) return null;

		if (data[0] == mMarker[0] && data[1] == mMarker[1] && data[2] == mMarker[2] && data[3] == mMarker[3])
		{
			try
			{
				BinaryReader br = new BinaryReader(new MemoryStream(data, 4, data.Length - 4));
				return ReadNode(br);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError("DataNode: " + ex.Message);
				return null;
			}
		}
		return ReadText(Encoding.UTF8.GetString(data));
	}

	/// <summary>
	/// Read a node from the file at the specified path (raw path first, then the documents folder).
	/// </summary>

	static public DataNode Read (string path, bool allowConfigAccess = false)
	{
		return Read(Tools.ReadFile(path));
	}

	/// <summary>
	/// Parse the text form. A single top-level node is returned as is; several become children of an unnamed root.
	/// </summary>

	static DataNode ReadText (string text)
	{
		if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
		List<DataNode> top = new List<DataNode>();
		List<DataNode> stack = new List<DataNode>();
		string[] lines = text.Split('\n');

		for (int i = 0; i < lines.Length; ++i)
		{
			string line = lines[i].TrimEnd('\r');
			int tabs = 0;
			while (tabs < line.Length && line[tabs] == '\t') ++tabs;
			string content = line.Trim();
			if (content.Length == 0 || content.StartsWith("//")) continue;

			DataNode node = new DataNode();
			int eq = (content[0] == '"') ? -1 : content.IndexOf('=');

			if (eq >= 0)
			{
				node.name = content.Substring(0, eq).Trim();
				string val = content.Substring(eq + 1).Trim();
				if (val.Length > 0) node.mText = val;
			}
			else node.name = content;

			if (tabs > stack.size) tabs = stack.size;
			while (stack.size > tabs) stack.Pop();

			if (stack.size == 0) top.Add(node);
			else stack[stack.size - 1].children.Add(node);
			stack.Add(node);
		}

		if (top.size == 0) return null;
		if (top.size == 1) return top[0];
		DataNode root = new DataNode();
		for (int i = 0; i < top.size; ++i) root.children.Add(top[i]);
		return root;
	}
}
}

// Stand-in for TNet's DataNode (TNet can't be had here): a small working replacement written from the game's calls.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// A named value with child nodes: the game's config, saves and shared player data.
	/// Text form: one node a line, "name = value", children indented one tab deeper than their parent. Values are typed:
	/// "quoted text", true/false, 12 (int), 12L (long), 1.5 (float), 1.5d (double), Vector3(1, 2, 3) (also Vector2, Vector4,
	/// Quaternion, Color, Color32, Rect, ObsInt), int[](1, 2), List&lt;string&gt;("a", "b"). A node with no '=' has no value.
	/// A structured value (IDataNodeSerializable, a plain object, a list of them) is written as its type name with its
	/// data as the child lines ("Item" children for list elements). Lines starting with // are comments.
	/// Binary form: a zero byte, then name, value (Serialization.WriteObject) and children; optionally GZip-compressed.
	/// </summary>

	public class DataNode
	{
		/// <summary>
		/// The node's name.
		/// </summary>

		public string name;

		/// <summary>
		/// The child nodes.
		/// </summary>

		public List<DataNode> children = new List<DataNode>();

		object mValue;
		Type mPendingType;	// a structured value read from text: its children hold it until it is asked for
		string mRaw;		// unquoted value text while reading

		public DataNode () { }
		public DataNode (string name) { this.name = name; }
		public DataNode (string name, object value) { this.name = name; mValue = value; }

		/// <summary>
		/// The node's value (a structured value read from text is built on first use).
		/// </summary>

		public object value
		{
			get
			{
				if (mPendingType != null) Materialize(mPendingType);
				return mValue;
			}
			set
			{
				mValue = value;
				mPendingType = null;
			}
		}

		/// <summary>
		/// The type of the value, or null.
		/// </summary>

		public Type type { get { object v = value; return (v != null) ? v.GetType() : null; } }

		/// <summary>
		/// A node tests true when it exists (so `node.GetChild("flag", false)` reads as "the flag is there").
		/// </summary>

		static public implicit operator bool (DataNode node) { return !ReferenceEquals(node, null); }

		/// <summary>
		/// Whether the node has child nodes.
		/// </summary>

		public bool hasChildren { get { return children.size > 0; } }

		#region Values

		/// <summary>
		/// The value converted to T (see Serialization.ConvertValue). A node whose children describe an object of type T
		/// (IDataNodeSerializable, or a plain object by its fields) gives that object, which then becomes the node's value.
		/// </summary>

		public T Get<T> ()
		{
			object v = GetValue(typeof(T));
			return (v == null) ? default(T) : (T)v;
		}

		/// <summary>
		/// The value converted to T, or 'def' if the node holds nothing.
		/// </summary>

		public T Get<T> (T def)
		{
			if (mValue == null && mPendingType == null && children.size == 0) return def;
			return Get<T>();
		}

		object GetValue (Type t)
		{
			if (mPendingType != null)
				Materialize((t == typeof(object) || Serialization.IsSimple(t) || t.IsAssignableFrom(mPendingType)) ? mPendingType : t);

			if (mValue == null)
			{
				if (children.size > 0 && t != typeof(object) && t != typeof(DataNode) && !Serialization.IsSimple(t) && CanBuild(t))
					Materialize(t);
				if (mValue == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			}

			if (t.IsInstanceOfType(mValue)) return mValue;
			object conv = Serialization.ConvertValue(mValue, t);

			// Keep converted lists and objects, so that changes made to them stay in the node
			if (conv != null && !t.IsValueType && t != typeof(string)) mValue = conv;
			return conv;
		}

		static bool CanBuild (Type t)
		{
			if (t.IsAbstract || t.IsInterface || t == typeof(string)) return false;
			return t.IsArray || t.IsValueType || t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null;
		}

		/// <summary>
		/// Build an object of the specified type from this node's children (the node is not changed).
		/// </summary>

		public object ToObject (Type t)
		{
			if (t == typeof(DataNode)) return (children.size > 0) ? children[0] : null;

			if (typeof(IDataNodeSerializable).IsAssignableFrom(t))
			{
				IDataNodeSerializable obj = (IDataNodeSerializable)Serialization.Create(t);
				obj.Deserialize(this);
				return obj;
			}

			Type elem = Serialization.GetElementType(t);

			if (elem != null)
			{
				object[] items = new object[children.size];
				for (int i = 0; i < children.size; ++i) items[i] = children[i].ToValue(elem);
				return Serialization.ConvertValue(items, t);
			}

			object o = Serialization.Create(t);
			FieldInfo[] fields = Serialization.GetSerializableFields(t);

			for (int i = 0; i < fields.Length; ++i)
			{
				DataNode child = GetChild(fields[i].Name);
				if (child != null) fields[i].SetValue(o, child.ToValue(fields[i].FieldType));
			}
			return o;
		}

		object ToValue (Type t)
		{
			if (mPendingType == null && mValue == null && children.size > 0 && !Serialization.IsSimple(t)) return ToObject(t);
			return GetValue(t);
		}

		void Materialize (Type t)
		{
			mPendingType = null;
			mValue = ToObject(t);
			if (t == typeof(DataNode)) { if (children.size > 0) children.RemoveAt(0); }
			else children.Clear();
		}

		#endregion
		#region Children

		/// <summary>
		/// The first child with the specified name, or null.
		/// </summary>

		public DataNode GetChild (string name)
		{
			for (int i = 0; i < children.size; ++i)
				if (children.buffer[i].name == name) return children.buffer[i];
			return null;
		}

		/// <summary>
		/// The first child with the specified name; it is added if missing and 'createIfMissing' is set.
		/// </summary>

		public DataNode GetChild (string name, bool createIfMissing)
		{
			DataNode child = GetChild(name);
			if (child == null && createIfMissing) child = AddChild(name);
			return child;
		}

		/// <summary>
		/// The value of the named child converted to T (default if there is no such child).
		/// </summary>

		public T GetChild<T> (string name)
		{
			DataNode child = GetChild(name);
			return (child != null) ? child.Get<T>() : default(T);
		}

		/// <summary>
		/// The value of the named child converted to T, or 'def' if there is no such child or it holds nothing.
		/// </summary>

		public T GetChild<T> (string name, T def)
		{
			DataNode child = GetChild(name);
			return (child != null) ? child.Get<T>(def) : def;
		}

		/// <summary>
		/// Set the value of the named child, adding the child if needed. Returns the child.
		/// </summary>

		public DataNode SetChild (string name, object value)
		{
			DataNode child = GetChild(name, true);
			child.value = value;
			return child;
		}

		/// <summary>
		/// Add a new child with no name.
		/// </summary>

		public DataNode AddChild () { return AddChild(null, null); }

		/// <summary>
		/// Add a new child with the specified name.
		/// </summary>

		public DataNode AddChild (string name) { return AddChild(name, null); }

		/// <summary>
		/// Add a new child with the specified name and value (even if one with that name exists).
		/// </summary>

		public DataNode AddChild (string name, object value)
		{
			DataNode child = new DataNode(name, value);
			children.Add(child);
			return child;
		}

		/// <summary>
		/// Remove the first child with the specified name. Returns whether there was one.
		/// </summary>

		public bool RemoveChild (string name)
		{
			for (int i = 0; i < children.size; ++i)
			{
				if (children.buffer[i].name == name)
				{
					children.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Forget the value and the children.
		/// </summary>

		public void Clear ()
		{
			mValue = null;
			mPendingType = null;
			children.Clear();
		}

		/// <summary>
		/// A copy of this node and its children (values are shared).
		/// </summary>

		public DataNode Clone ()
		{
			DataNode copy = new DataNode(name, mValue);
			copy.mPendingType = mPendingType;
			for (int i = 0; i < children.size; ++i) copy.children.Add(children.buffer[i].Clone());
			return copy;
		}

		#endregion
		#region Binary form

		/// <summary>
		/// Write the node in binary, optionally GZip-compressed.
		/// </summary>

		public void Write (BinaryWriter writer, bool compressed = false)
		{
			if (compressed)
			{
				MemoryStream raw = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(raw);
				Write(bw, false);
				bw.Flush();

				MemoryStream packed = new MemoryStream();
				using (GZipStream gz = new GZipStream(packed, CompressionMode.Compress, true))
					gz.Write(raw.GetBuffer(), 0, (int)raw.Length);
				writer.Write(packed.ToArray());
			}
			else
			{
				writer.Write((byte)0);
				WriteBinary(writer);
			}
			writer.Flush();
		}

		void WriteBinary (BinaryWriter writer)
		{
			writer.Write(name != null);
			if (name != null) writer.Write(name);
			Serialization.WriteObject(writer, value);
			Serialization.WriteInt(writer, children.size);
			for (int i = 0; i < children.size; ++i) children.buffer[i].WriteBinary(writer);
		}

		/// <summary>
		/// Read a node written in binary by Write(BinaryWriter) without compression.
		/// </summary>

		static public DataNode Read (BinaryReader reader)
		{
			if (reader.ReadByte() != 0) throw new InvalidDataException("Not a binary DataNode");
			return ReadBinary(reader);
		}

		static DataNode ReadBinary (BinaryReader reader)
		{
			DataNode node = new DataNode();
			if (reader.ReadBoolean()) node.name = reader.ReadString();
			node.mValue = Serialization.ReadObject(reader);
			int count = Serialization.ReadInt(reader);
			for (int i = 0; i < count; ++i) node.children.Add(ReadBinary(reader));
			return node;
		}

		/// <summary>
		/// Read a node from bytes in any of its forms: compressed, binary or text. Null if there is nothing to read.
		/// </summary>

		static public DataNode Read (byte[] data)
		{
			if (data == null || data.Length == 0) return null;

			if (data.Length > 2 && data[0] == 0x1F && data[1] == 0x8B)
			{
				MemoryStream output = new MemoryStream();
				using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
					gz.CopyTo(output);
				return Read(output.ToArray());
			}

			if (data[0] == 0) return Read(new BinaryReader(new MemoryStream(data)));
			return Read(new StreamReader(new MemoryStream(data), Encoding.UTF8));
		}

		#endregion
		#region Text form

		/// <summary>
		/// Write the node and its children in the text form ('tab' is the indentation of this node). The writer is flushed.
		/// </summary>

		public void Write (TextWriter writer, int tab = 0)
		{
			WriteText(writer, tab);
			writer.Flush();
		}

		void WriteText (TextWriter writer, int tab)
		{
			if (tab == 0 && name == null && mValue == null && mPendingType == null)
			{
				// An unnamed root holding several top-level nodes, as Read returns them
				for (int i = 0; i < children.size; ++i) children.buffer[i].WriteText(writer, 0);
				return;
			}

			for (int i = 0; i < tab; ++i) writer.Write('\t');
			writer.Write(name ?? string.Empty);
			object v = value;
			DataNode inner = null;

			if (v != null && !(v is UnityEngine.Object) && tab < 64)
			{
				string text = ValueToText(v);

				if (text == null)
				{
					// A structured value: its type name, then its data as child lines
					inner = ObjectToNode(v);
					text = Serialization.TypeToName(v.GetType());
				}
				writer.Write(" = ");
				writer.Write(text);
			}
			writer.Write('\n');

			if (inner != null)
				for (int i = 0; i < inner.children.size; ++i) inner.children.buffer[i].WriteText(writer, tab + 1);

			for (int i = 0; i < children.size; ++i) children.buffer[i].WriteText(writer, tab + 1);
		}

		static DataNode ObjectToNode (object v)
		{
			DataNode node = new DataNode();
			Type t = v.GetType();

			if (v is DataNode) node.children.Add((DataNode)v);
			else if (v is IDataNodeSerializable) ((IDataNodeSerializable)v).Serialize(node);
			else if (Serialization.GetElementType(t) != null)
			{
				foreach (object o in (System.Collections.IEnumerable)v) node.AddChild("Item", o);
			}
			else
			{
				FieldInfo[] fields = Serialization.GetSerializableFields(t);
				for (int i = 0; i < fields.Length; ++i) node.AddChild(fields[i].Name, fields[i].GetValue(v));
			}
			return node;
		}

		static string F (float f)
		{
			string s = f.ToString("R", CultureInfo.InvariantCulture);
			if (s.IndexOf('.') == -1 && s.IndexOf('E') == -1 && s.IndexOf('N') == -1 && s.IndexOf('I') == -1) s += ".0";
			return s;
		}

		static string Quote (string s)
		{
			StringBuilder sb = new StringBuilder(s.Length + 2);
			sb.Append('"');

			foreach (char c in s)
			{
				if (c == '"') sb.Append("\\\"");
				else if (c == '\\') sb.Append("\\\\");
				else if (c == '\n') sb.Append("\\n");
				else if (c == '\r') sb.Append("\\r");
				else if (c == '\t') sb.Append("\\t");
				else sb.Append(c);
			}
			sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// The value as one line of text, or null if it is a structured value.
		/// </summary>

		static string ValueToText (object v)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			if (v is string) return Quote((string)v);
			if (v is char) return Quote(v.ToString());
			if (v is bool) return ((bool)v) ? "true" : "false";
			if (v is Enum) return Quote(v.ToString());
			if (v is int || v is short || v is byte || v is sbyte || v is ushort || v is uint) return ((IFormattable)v).ToString(null, ci);
			if (v is long) return ((long)v).ToString(ci) + "L";
			if (v is ulong) return ((ulong)v).ToString(ci) + "L";
			if (v is float) return F((float)v);
			if (v is double) return ((double)v).ToString("R", ci) + "d";
			if (v is ObsInt) return "ObsInt(" + ((ObsInt)v).revealed.ToString(ci) + ")";
			if (v is Vector2) { Vector2 a = (Vector2)v; return "Vector2(" + F(a.x) + ", " + F(a.y) + ")"; }
			if (v is Vector3) { Vector3 a = (Vector3)v; return "Vector3(" + F(a.x) + ", " + F(a.y) + ", " + F(a.z) + ")"; }
			if (v is Vector4) { Vector4 a = (Vector4)v; return "Vector4(" + F(a.x) + ", " + F(a.y) + ", " + F(a.z) + ", " + F(a.w) + ")"; }
			if (v is Quaternion) { Quaternion a = (Quaternion)v; return "Quaternion(" + F(a.x) + ", " + F(a.y) + ", " + F(a.z) + ", " + F(a.w) + ")"; }
			if (v is Color) { Color a = (Color)v; return "Color(" + F(a.r) + ", " + F(a.g) + ", " + F(a.b) + ", " + F(a.a) + ")"; }
			if (v is Color32) { Color32 a = (Color32)v; return "Color32(" + a.r + ", " + a.g + ", " + a.b + ", " + a.a + ")"; }
			if (v is Rect) { Rect a = (Rect)v; return "Rect(" + F(a.x) + ", " + F(a.y) + ", " + F(a.width) + ", " + F(a.height) + ")"; }

			Type elem = Serialization.GetElementType(v.GetType());

			if (elem != null && Serialization.IsSimple(elem))
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(Serialization.TypeToName(v.GetType()));
				sb.Append('(');
				bool first = true;

				foreach (object o in (System.Collections.IEnumerable)v)
				{
					if (!first) sb.Append(", ");
					first = false;
					sb.Append(o == null ? "null" : ValueToText(o));
				}
				sb.Append(')');
				return sb.ToString();
			}
			return null;
		}

		/// <summary>
		/// Parse one value as the text form writes it. Text that is nothing else is taken as a string.
		/// </summary>

		static public object ParseValue (string s)
		{
			if (s == null) return null;
			s = s.Trim();
			if (s.Length == 0) return string.Empty;
			if (s[0] == '"') return Unquote(s);
			if (s == "true") return true;
			if (s == "false") return false;
			if (s == "null") return null;

			object num = ParseNumber(s);
			if (num != null) return num;

			int paren = s.IndexOf('(');

			if (paren > 0 && s[s.Length - 1] == ')')
			{
				Type t = Serialization.NameToType(s.Substring(0, paren));

				if (t != null)
				{
					List<string> parts = Serialization.SplitTopLevel(s.Substring(paren + 1, s.Length - paren - 2), ',');
					object[] args = new object[parts.size];
					for (int i = 0; i < parts.size; ++i) args[i] = ParseValue(parts[i]);

					if (t == typeof(ObsInt) && args.Length == 1) return new ObsInt((int)Serialization.ConvertValue(args[0], typeof(int)));
					if (t == typeof(Vector2) && args.Length == 2) return new Vector2(Fl(args[0]), Fl(args[1]));
					if (t == typeof(Vector3) && args.Length == 3) return new Vector3(Fl(args[0]), Fl(args[1]), Fl(args[2]));
					if (t == typeof(Vector4) && args.Length == 4) return new Vector4(Fl(args[0]), Fl(args[1]), Fl(args[2]), Fl(args[3]));
					if (t == typeof(Quaternion) && args.Length == 4) return new Quaternion(Fl(args[0]), Fl(args[1]), Fl(args[2]), Fl(args[3]));
					if (t == typeof(Color) && args.Length == 4) return new Color(Fl(args[0]), Fl(args[1]), Fl(args[2]), Fl(args[3]));
					if (t == typeof(Color) && args.Length == 3) return new Color(Fl(args[0]), Fl(args[1]), Fl(args[2]));
					if (t == typeof(Color32) && args.Length == 4) return new Color32(By(args[0]), By(args[1]), By(args[2]), By(args[3]));
					if (t == typeof(Rect) && args.Length == 4) return new Rect(Fl(args[0]), Fl(args[1]), Fl(args[2]), Fl(args[3]));
					if (Serialization.GetElementType(t) != null) return Serialization.ConvertValue(args, t);
				}
			}
			return s;
		}

		static float Fl (object o) { return (float)Serialization.ConvertValue(o, typeof(float)); }
		static byte By (object o) { return (byte)Serialization.ConvertValue(o, typeof(byte)); }

		static object ParseNumber (string s)
		{
			char c = s[0];
			if (!(char.IsDigit(c) || ((c == '-' || c == '+' || c == '.') && s.Length > 1))) return null;
			CultureInfo ci = CultureInfo.InvariantCulture;
			char last = s[s.Length - 1];

			if (last == 'L' || last == 'l')
			{
				long l;
				string body = s.Substring(0, s.Length - 1);
				if (long.TryParse(body, NumberStyles.Integer, ci, out l)) return l;
				ulong ul;
				if (ulong.TryParse(body, NumberStyles.Integer, ci, out ul)) return ul;
				return null;
			}

			if (last == 'd' || last == 'D')
			{
				double d;
				if (double.TryParse(s.Substring(0, s.Length - 1), NumberStyles.Float, ci, out d)) return d;
				return null;
			}

			if (last == 'f' || last == 'F') s = s.Substring(0, s.Length - 1);

			int iv;
			if (last != 'f' && last != 'F' && int.TryParse(s, NumberStyles.Integer, ci, out iv)) return iv;
			long lv;
			if (last != 'f' && last != 'F' && long.TryParse(s, NumberStyles.Integer, ci, out lv)) return lv;
			float fv;
			if (float.TryParse(s, NumberStyles.Float, ci, out fv)) return fv;
			return null;
		}

		static string Unquote (string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);

			for (int i = 1; i < s.Length; ++i)
			{
				char c = s[i];
				if (c == '"') break;

				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					if (n == 'n') sb.Append('\n');
					else if (n == 'r') sb.Append('\r');
					else if (n == 't') sb.Append('\t');
					else sb.Append(n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Read nodes in the text form. Several top-level nodes come back as the children of an unnamed node.
		/// A line's parent is the closest line above it that is indented less.
		/// </summary>

		static public DataNode Read (TextReader reader)
		{
			List<DataNode> roots = new List<DataNode>();
			List<DataNode> stack = new List<DataNode>();
			List<int> indents = new List<int>();
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				int depth = 0;
				while (depth < line.Length && line[depth] == '\t') ++depth;
				string content = line.Substring(depth).Trim();
				if (content.Length == 0 || content.StartsWith("//")) continue;
				if (content[0] == '\uFEFF') content = content.Substring(1);

				DataNode node = new DataNode();
				int eq = content.IndexOf('=');

				if (eq == -1) node.name = content;
				else
				{
					node.name = content.Substring(0, eq).Trim();
					string raw = content.Substring(eq + 1).Trim();
					node.mValue = ParseValue(raw);
					if (raw.Length > 0 && raw[0] != '"' && node.mValue is string) node.mRaw = raw;
				}

				// The parent is the closest line above that is indented less
				while (indents.size > 0 && indents[indents.size - 1] >= depth) { indents.Pop(); stack.Pop(); }

				if (stack.size == 0) roots.Add(node);
				else stack[stack.size - 1].children.Add(node);
				stack.Add(node);
				indents.Add(depth);
			}

			for (int i = 0; i < roots.size; ++i) roots[i].ResolveTags();
			if (roots.size == 0) return null;
			if (roots.size == 1) return roots[0];
			DataNode root = new DataNode();
			for (int i = 0; i < roots.size; ++i) root.children.Add(roots[i]);
			return root;
		}

		/// <summary>
		/// After reading text: an unquoted type name with child lines becomes a structured value, built when asked for.
		/// </summary>

		void ResolveTags ()
		{
			if (mRaw != null && children.size > 0)
			{
				Type t = Serialization.NameToType(mRaw);

				if (t != null && !Serialization.IsSimple(t) && !typeof(UnityEngine.Object).IsAssignableFrom(t) && (t == typeof(DataNode) || CanBuild(t)))
				{
					mPendingType = t;
					mValue = null;
				}
			}
			mRaw = null;
			for (int i = 0; i < children.size; ++i) children.buffer[i].ResolveTags();
		}

		/// <summary>
		/// The node and its children in the text form.
		/// </summary>

		public override string ToString ()
		{
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			sw.NewLine = "\n";
			WriteText(sw, 0);
			return sw.ToString();
		}

		#endregion
	}
}

// Stand-in for TNet's Serialization (TNet can't be had here): a small working replacement written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// Binary writing and reading of objects with their type (WriteObject/ReadObject), compact integers (WriteInt/ReadInt),
	/// type names as the text form writes them, and the value conversion that DataNode.Get and RFC calls use.
	/// </summary>

	static public class Serialization
	{
		// Type codes of the binary form (this replacement's own).
		const byte tNull = 0, tBool = 1, tByte = 2, tUShort = 3, tInt = 4, tUInt = 5, tFloat = 6, tString = 7, tBytes = 8,
			tShort = 9, tLong = 10, tULong = 11, tDouble = 12, tChar = 13, tSByte = 14, tVector2 = 15, tVector3 = 16,
			tVector4 = 17, tQuaternion = 18, tColor = 19, tColor32 = 20, tRect = 21, tDataNode = 22, tObsInt = 23,
			tArray = 30, tList = 31, tSysList = 32, tBinary = 40, tFields = 41, tEnum = 42, tNodeObject = 43;

		static Dictionary<string, Type> mNameToType = new Dictionary<string, Type>();
		static Dictionary<Type, string> mTypeToName = new Dictionary<Type, string>();
		static Dictionary<string, string> mAliases = new Dictionary<string, string>
		{
			{ "bool", "System.Boolean" }, { "byte", "System.Byte" }, { "sbyte", "System.SByte" }, { "short", "System.Int16" },
			{ "ushort", "System.UInt16" }, { "int", "System.Int32" }, { "uint", "System.UInt32" }, { "long", "System.Int64" },
			{ "ulong", "System.UInt64" }, { "float", "System.Single" }, { "double", "System.Double" }, { "string", "System.String" },
			{ "char", "System.Char" }, { "object", "System.Object" },
		};

		#region Compact integers

		/// <summary>
		/// Write an integer in 7-bit groups (small values take one byte).
		/// </summary>

		static public void WriteInt (BinaryWriter bw, int val)
		{
			uint v = (uint)val;
			while (v >= 0x80) { bw.Write((byte)(v | 0x80)); v >>= 7; }
			bw.Write((byte)v);
		}

		/// <summary>
		/// Read an integer written by WriteInt.
		/// </summary>

		static public int ReadInt (BinaryReader reader)
		{
			uint v = 0;
			int shift = 0;

			for (;;)
			{
				byte b = reader.ReadByte();
				v |= (uint)(b & 0x7F) << shift;
				if ((b & 0x80) == 0) break;
				shift += 7;
				if (shift > 35) throw new InvalidDataException("Bad compact integer");
			}
			return (int)v;
		}

		#endregion
		#region Type names

		/// <summary>
		/// The name the text and binary forms use for a type: C# aliases, 'T[]' for arrays, 'List&lt;T&gt;' for TNet's list,
		/// the short name for engine and TNet types, the full name otherwise.
		/// </summary>

		static public string TypeToName (Type type)
		{
			if (type == null) return "null";
			string name;
			if (mTypeToName.TryGetValue(type, out name)) return name;

			foreach (KeyValuePair<string, string> kv in mAliases)
				if (kv.Value == type.FullName) { name = kv.Key; break; }

			if (name == null)
			{
				if (type.IsArray) name = TypeToName(type.GetElementType()) + "[]";
				else if (type.IsGenericType)
				{
					Type def = type.GetGenericTypeDefinition();
					Type[] args = type.GetGenericArguments();
					string basis = (def == typeof(List<>)) ? "List" : def.FullName.Substring(0, def.FullName.IndexOf('`'));
					string[] names = new string[args.Length];
					for (int i = 0; i < args.Length; ++i) names[i] = TypeToName(args[i]);
					name = basis + "<" + string.Join(",", names) + ">";
				}
				else if (type.Namespace == "UnityEngine" || type.Namespace == "TNet") name = type.Name;
				else name = type.FullName.Replace('+', '.');
			}
			mTypeToName[type] = name;
			return name;
		}

		/// <summary>
		/// The type with the specified name (as TypeToName writes it; '.' may stand for the '+' of nested types). Null if unknown.
		/// </summary>

		static public Type NameToType (string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			name = name.Trim();
			Type type;
			if (mNameToType.TryGetValue(name, out type)) return type;

			if (name.EndsWith("[]"))
			{
				Type elem = NameToType(name.Substring(0, name.Length - 2));
				type = (elem != null) ? elem.MakeArrayType() : null;
			}
			else if (name.EndsWith(">") && name.IndexOf('<') > 0)
			{
				int lt = name.IndexOf('<');
				string basis = name.Substring(0, lt);
				List<string> parts = SplitTopLevel(name.Substring(lt + 1, name.Length - lt - 2), ',');
				Type[] args = new Type[parts.size];

				for (int i = 0; i < parts.size; ++i)
				{
					args[i] = NameToType(parts[i]);
					if (args[i] == null) { mNameToType[name] = null; return null; }
				}

				Type def = (basis == "List" || basis == "TNet.List") ? typeof(List<>) : FindType(basis + "`" + args.Length);
				if (def != null) { try { type = def.MakeGenericType(args); } catch (Exception) { type = null; } }
			}
			else
			{
				string full;
				if (mAliases.TryGetValue(name, out full)) type = Type.GetType(full);
				if (type == null) type = FindType("UnityEngine." + name);
				if (type == null) type = FindType("TNet." + name);
				if (type == null) type = FindType(name);

				// "Outer.Inner" may be a nested type "Outer+Inner"
				string nested = name;

				for (int i = nested.LastIndexOf('.'); type == null && i > 0; i = nested.LastIndexOf('.', i - 1))
				{
					nested = nested.Substring(0, i) + "+" + nested.Substring(i + 1);
					type = FindType(nested);
				}
			}
			mNameToType[name] = type;
			return type;
		}

		static Type FindType (string fullName)
		{
			Type t = Type.GetType(fullName);
			if (t != null) return t;

			// The assemblies loaded beside this one first (a process may hold several copies of the game), then the others
			IEnumerable<Assembly> own = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Serialization).Assembly).Assemblies;

			foreach (IEnumerable<Assembly> list in new IEnumerable<Assembly>[] { own, AppDomain.CurrentDomain.GetAssemblies() })
			{
				foreach (Assembly asm in list)
				{
					try { t = asm.GetType(fullName); } catch (Exception) { t = null; }
					if (t != null) return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Split a string at the separator where it is not inside quotes, parentheses or angle brackets.
		/// </summary>

		static public List<string> SplitTopLevel (string text, char separator)
		{
			List<string> list = new List<string>();
			int depth = 0, start = 0;
			bool quoted = false;

			for (int i = 0; i < text.Length; ++i)
			{
				char c = text[i];

				if (quoted)
				{
					if (c == '\\') ++i;
					else if (c == '"') quoted = false;
				}
				else if (c == '"') quoted = true;
				else if (c == '(' || c == '<' || c == '[') ++depth;
				else if (c == ')' || c == '>' || c == ']') --depth;
				else if (c == separator && depth == 0)
				{
					list.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}

			string last = text.Substring(start).Trim();
			if (last.Length > 0 || list.size > 0) list.Add(last);
			return list;
		}

		#endregion
		#region Objects

		/// <summary>
		/// Whether the type is written as a single value (numbers, text, vectors, colors...) rather than as a structure.
		/// </summary>

		static public bool IsSimple (Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) ||
				t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Color32) ||
				t == typeof(Rect) || t == typeof(ObsInt);
		}

		/// <summary>
		/// The element type of an array or list type, or null.
		/// </summary>

		static public Type GetElementType (Type t)
		{
			if (t.IsArray) return t.GetElementType();

			if (t.IsGenericType)
			{
				Type def = t.GetGenericTypeDefinition();
				if (def == typeof(List<>) || def == typeof(System.Collections.Generic.List<>)) return t.GetGenericArguments()[0];
			}
			return null;
		}

		/// <summary>
		/// The fields that are serialized for a plain object: public instance fields not marked NonSerialized.
		/// </summary>

		static public FieldInfo[] GetSerializableFields (Type t)
		{
			FieldInfo[] all = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
			System.Collections.Generic.List<FieldInfo> list = new System.Collections.Generic.List<FieldInfo>();
			for (int i = 0; i < all.Length; ++i)
				if (!all[i].IsDefined(typeof(NonSerializedAttribute), false) && !all[i].IsInitOnly) list.Add(all[i]);
			return list.ToArray();
		}

		/// <summary>
		/// A new instance of the type, with its constructor if it has a parameterless one.
		/// </summary>

		static public object Create (Type t)
		{
			if (t == typeof(string)) return string.Empty;
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			try { return Activator.CreateInstance(t, true); }
			catch (Exception) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}

		/// <summary>
		/// Write an object with its type so that ReadObject gets it back.
		/// </summary>

		static public void WriteObject (BinaryWriter bw, object obj)
		{
			if (obj == null) { bw.Write(tNull); return; }
			if (mDepth > 64) throw new InvalidDataException("Object nesting too deep to serialize");
			++mDepth;
			try { WriteObjectInner(bw, obj); }
			finally { --mDepth; }
		}

		[ThreadStatic] static int mDepth;

		static void WriteObjectInner (BinaryWriter bw, object obj)
		{
			Type t = obj.GetType();
			if (obj is UnityEngine.Object) throw new InvalidDataException("Engine objects can't be serialized: " + t.Name);

			if (t.IsEnum) { bw.Write(tEnum); bw.Write(TypeToName(t)); bw.Write(System.Convert.ToInt64(obj, CultureInfo.InvariantCulture)); return; }
			if (obj is bool) { bw.Write(tBool); bw.Write((bool)obj); return; }
			if (obj is byte) { bw.Write(tByte); bw.Write((byte)obj); return; }
			if (obj is sbyte) { bw.Write(tSByte); bw.Write((sbyte)obj); return; }
			if (obj is short) { bw.Write(tShort); bw.Write((short)obj); return; }
			if (obj is ushort) { bw.Write(tUShort); bw.Write((ushort)obj); return; }
			if (obj is int) { bw.Write(tInt); bw.Write((int)obj); return; }
			if (obj is uint) { bw.Write(tUInt); bw.Write((uint)obj); return; }
			if (obj is long) { bw.Write(tLong); bw.Write((long)obj); return; }
			if (obj is ulong) { bw.Write(tULong); bw.Write((ulong)obj); return; }
			if (obj is float) { bw.Write(tFloat); bw.Write((float)obj); return; }
			if (obj is double) { bw.Write(tDouble); bw.Write((double)obj); return; }
			if (obj is char) { bw.Write(tChar); bw.Write((ushort)(char)obj); return; }
			if (obj is string) { bw.Write(tString); bw.Write((string)obj); return; }
			if (obj is byte[]) { byte[] b = (byte[])obj; bw.Write(tBytes); WriteInt(bw, b.Length); bw.Write(b); return; }
			if (obj is ObsInt) { bw.Write(tObsInt); bw.Write(((ObsInt)obj).obscured); return; }
			if (obj is Vector2) { Vector2 v = (Vector2)obj; bw.Write(tVector2); bw.Write(v.x); bw.Write(v.y); return; }
			if (obj is Vector3) { Vector3 v = (Vector3)obj; bw.Write(tVector3); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); return; }
			if (obj is Vector4) { Vector4 v = (Vector4)obj; bw.Write(tVector4); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return; }
			if (obj is Quaternion) { Quaternion q = (Quaternion)obj; bw.Write(tQuaternion); bw.Write(q.x); bw.Write(q.y); bw.Write(q.z); bw.Write(q.w); return; }
			if (obj is Color) { Color c = (Color)obj; bw.Write(tColor); bw.Write(c.r); bw.Write(c.g); bw.Write(c.b); bw.Write(c.a); return; }
			if (obj is Color32) { Color32 c = (Color32)obj; bw.Write(tColor32); bw.Write(c.r); bw.Write(c.g); bw.Write(c.b); bw.Write(c.a); return; }
			if (obj is Rect) { Rect r = (Rect)obj; bw.Write(tRect); bw.Write(r.x); bw.Write(r.y); bw.Write(r.width); bw.Write(r.height); return; }
			if (obj is DataNode) { bw.Write(tDataNode); ((DataNode)obj).Write(bw, false); return; }

			if (obj is IBinarySerializable)
			{
				bw.Write(tBinary);
				bw.Write(TypeToName(t));
				((IBinarySerializable)obj).Serialize(bw);
				return;
			}

			if (obj is IDataNodeSerializable)
			{
				bw.Write(tNodeObject);
				bw.Write(TypeToName(t));
				DataNode node = new DataNode(t.Name);
				((IDataNodeSerializable)obj).Serialize(node);
				node.Write(bw, false);
				return;
			}

			Type elem = GetElementType(t);

			if (elem != null)
			{
				IList list = obj as IList;
				int count = (t.IsArray || !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(List<>)) ? list.Count : (int)t.GetField("size").GetValue(obj);
				if (!t.IsArray && t.GetGenericTypeDefinition() == typeof(List<>)) list = (IList)t.GetField("buffer").GetValue(obj);
				bw.Write(t.IsArray ? tArray : (t.GetGenericTypeDefinition() == typeof(List<>) ? tList : tSysList));
				bw.Write(TypeToName(elem));
				WriteInt(bw, count);
				for (int i = 0; i < count; ++i) WriteObject(bw, list[i]);
				return;
			}

			// Any other object: its serializable fields by name
			FieldInfo[] fields = GetSerializableFields(t);
			bw.Write(tFields);
			bw.Write(TypeToName(t));
			WriteInt(bw, fields.Length);

			for (int i = 0; i < fields.Length; ++i)
			{
				bw.Write(fields[i].Name);
				WriteObject(bw, fields[i].GetValue(obj));
			}
		}

		/// <summary>
		/// Read an object written by WriteObject (null at the end of the stream).
		/// </summary>

		static public object ReadObject (BinaryReader reader)
		{
			// Nothing left to read: nothing was written
			Stream bs = reader.BaseStream;
			if (bs.CanSeek && bs.Position >= bs.Length) return null;
			byte code = reader.ReadByte();

			switch (code)
			{
				case tNull: return null;
				case tBool: return reader.ReadBoolean();
				case tByte: return reader.ReadByte();
				case tSByte: return reader.ReadSByte();
				case tShort: return reader.ReadInt16();
				case tUShort: return reader.ReadUInt16();
				case tInt: return reader.ReadInt32();
				case tUInt: return reader.ReadUInt32();
				case tLong: return reader.ReadInt64();
				case tULong: return reader.ReadUInt64();
				case tFloat: return reader.ReadSingle();
				case tDouble: return reader.ReadDouble();
				case tChar: return (char)reader.ReadUInt16();
				case tString: return reader.ReadString();
				case tBytes: return reader.ReadBytes(ReadInt(reader));
				case tObsInt: { ObsInt o = new ObsInt(); o.obscured = reader.ReadInt32(); return o; }
				case tVector2: return new Vector2(reader.ReadSingle(), reader.ReadSingle());
				case tVector3: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case tVector4: return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case tQuaternion: return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case tColor: return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case tColor32: return new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
				case tRect: return new Rect(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case tDataNode: return DataNode.Read(reader);
				case tEnum:
				{
					Type et = NameToType(reader.ReadString());
					long v = reader.ReadInt64();
					return (et != null && et.IsEnum) ? Enum.ToObject(et, v) : (object)v;
				}
				case tBinary:
				{
					string name = reader.ReadString();
					Type bt = NameToType(name);
					if (bt == null) throw new InvalidDataException("Unknown type " + name);
					IBinarySerializable obj = (IBinarySerializable)Create(bt);
					obj.Deserialize(reader);
					return obj;
				}
				case tNodeObject:
				{
					string name = reader.ReadString();
					Type nt = NameToType(name);
					DataNode node = DataNode.Read(reader);
					if (nt == null) return node;
					IDataNodeSerializable obj = (IDataNodeSerializable)Create(nt);
					obj.Deserialize(node);
					return obj;
				}
				case tArray:
				case tList:
				case tSysList:
				{
					string name = reader.ReadString();
					Type elem = NameToType(name) ?? typeof(object);
					int count = ReadInt(reader);
					Array arr = Array.CreateInstance(elem, count);
					for (int i = 0; i < count; ++i) arr.SetValue(ConvertValue(ReadObject(reader), elem), i);
					if (code == tArray) return arr;
					Type lt = (code == tList ? typeof(List<>) : typeof(System.Collections.Generic.List<>)).MakeGenericType(elem);
					return ConvertValue(arr, lt);
				}
				case tFields:
				{
					string name = reader.ReadString();
					Type ft = NameToType(name);
					int count = ReadInt(reader);
					object obj = (ft != null) ? Create(ft) : null;

					for (int i = 0; i < count; ++i)
					{
						string fname = reader.ReadString();
						object val = ReadObject(reader);

						if (obj != null)
						{
							FieldInfo fi = ft.GetField(fname, BindingFlags.Public | BindingFlags.Instance);
							if (fi != null) fi.SetValue(obj, ConvertValue(val, fi.FieldType));
						}
					}
					return obj;
				}
			}
			throw new InvalidDataException("Unknown serialized type code " + code);
		}

		/// <summary>
		/// Read an object written by WriteObject, converted to T.
		/// </summary>

		static public T ReadObject<T> (BinaryReader reader)
		{
			object obj = ReadObject(reader);
			return (T)ConvertValue(obj, typeof(T));
		}

		/// <summary>
		/// A deep copy made by writing and reading the object (the object itself if it can't be written).
		/// </summary>

		static public object Copy (object obj)
		{
			if (obj == null || obj is string || obj.GetType().IsPrimitive) return obj;

			try
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				WriteObject(bw, obj);
				bw.Flush();
				ms.Position = 0;
				return ReadObject(new BinaryReader(ms));
			}
			catch (Exception) { return obj; }
		}

		#endregion
		#region Conversion

		/// <summary>
		/// Convert a value to the specified type: numbers between numeric types, text to numbers, enums and booleans,
		/// arrays and lists element by element, ObsInt to and from int, DataNodes to IDataNodeSerializable objects.
		/// Returns the type's default when there is no sensible conversion.
		/// </summary>

		static public object ConvertValue (object value, Type type)
		{
			if (type == null || type == typeof(object)) return value;
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;

			try
			{
				if (value is ObsInt && type != typeof(ObsInt)) return ConvertValue(((ObsInt)value).revealed, type);

				if (type == typeof(string))
				{
					IFormattable f = value as IFormattable;
					return (f != null) ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
				}

				if (type == typeof(ObsInt)) return new ObsInt((int)ConvertValue(value, typeof(int)));

				if (type.IsEnum)
				{
					if (value is string) return Enum.Parse(type, (string)value, true);
					return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}

				if (type == typeof(bool) && value is string)
				{
					string s = ((string)value).Trim();
					return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
				}

				if ((type.IsPrimitive || type == typeof(decimal)) && value is IConvertible)
				{
					if (value is string && type != typeof(char))
					{
						string s = ((string)value).Trim().TrimEnd('f', 'F', 'd', 'D', 'L', 'l');
						if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
							return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
						return System.Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
					}
					if ((value is float || value is double) && type != typeof(float) && type != typeof(double) && type != typeof(decimal) && type != typeof(bool))
						return System.Convert.ChangeType(Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
					return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}

				if (value is DataNode)
				{
					DataNode node = (DataNode)value;
					if (typeof(IDataNodeSerializable).IsAssignableFrom(type) || !IsSimple(type)) return node.ToObject(type);
					return ConvertValue(node.value, type);
				}

				Type elem = GetElementType(type);

				if (elem != null && value is IEnumerable && !(value is string))
				{
					System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();
					foreach (object o in (IEnumerable)value) items.Add(ConvertValue(o, elem));

					if (type.IsArray)
					{
						Array arr = Array.CreateInstance(elem, items.Count);
						for (int i = 0; i < items.Count; ++i) arr.SetValue(items[i], i);
						return arr;
					}

					object list = Activator.CreateInstance(type);
					MethodInfo add = type.GetMethod("Add", new Type[] { elem });
					for (int i = 0; i < items.Count; ++i) add.Invoke(list, new object[] { items[i] });
					return list;
				}

				if (type == typeof(Vector3) && value is Vector2) { Vector2 v = (Vector2)value; return new Vector3(v.x, v.y, 0f); }
				if (type == typeof(Vector2) && value is Vector3) { Vector3 v = (Vector3)value; return new Vector2(v.x, v.y); }
				if (type == typeof(Color) && value is Color32) return (Color)(Color32)value;
				if (type == typeof(Color32) && value is Color) return (Color32)(Color)value;
			}
			catch (Exception) { }

			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		#endregion
	}
}

// Stand-in for UnityEngine's Color and Color32 (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// An RGBA colour with float channels (0..1).
	/// </summary>

	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color (float r, float g, float b) { this.r = r; this.g = g; this.b = b; this.a = 1f; }

		static public Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		static public Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		static public Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		static public Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		static public Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		static public Color yellow { get { return new Color(1f, 0.92f, 0.016f, 1f); } }
		static public Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		static public Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		static public Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		/// <summary>
		/// Perceived brightness.
		/// </summary>

		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }
		public float maxColorComponent { get { return Math.Max(r, Math.Max(g, b)); } }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return r;
					case 1: return g;
					case 2: return b;
					case 3: return a;
				}
				throw new IndexOutOfRangeException("Invalid Color index");
			}
			set
			{
				switch (index)
				{
					case 0: r = value; break;
					case 1: g = value; break;
					case 2: b = value; break;
					case 3: a = value; break;
					default: throw new IndexOutOfRangeException("Invalid Color index");
				}
			}
		}

		static public Color Lerp (Color x, Color y, float t) { return LerpUnclamped(x, y, Mathf.Clamp01(t)); }

		static public Color LerpUnclamped (Color x, Color y, float t)
		{
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		static public Color operator + (Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
		static public Color operator - (Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
		static public Color operator * (Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
		static public Color operator * (Color x, float f) { return new Color(x.r * f, x.g * f, x.b * f, x.a * f); }
		static public Color operator * (float f, Color x) { return new Color(x.r * f, x.g * f, x.b * f, x.a * f); }
		static public Color operator / (Color x, float f) { return new Color(x.r / f, x.g / f, x.b / f, x.a / f); }
		static public bool operator == (Color x, Color y) { return (Vector4)x == (Vector4)y; }
		static public bool operator != (Color x, Color y) { return !(x == y); }

		static public implicit operator Vector4 (Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		static public implicit operator Color (Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public bool Equals (Color o) { return r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a); }
		public override bool Equals (object o) { return (o is Color) && Equals((Color)o); }
		public override int GetHashCode () { return ((Vector4)this).GetHashCode(); }

		public override string ToString ()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	/// <summary>
	/// An RGBA colour with byte channels (0..255).
	/// </summary>

	[Serializable]
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32 (byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte ToByte (float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		static public implicit operator Color32 (Color c) { return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)); }
		static public implicit operator Color (Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		static public Color32 Lerp (Color32 x, Color32 y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color32((byte)(x.r + (y.r - x.r) * t), (byte)(x.g + (y.g - x.g) * t), (byte)(x.b + (y.b - x.b) * t), (byte)(x.a + (y.a - x.a) * t));
		}

		public override string ToString () { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}
}

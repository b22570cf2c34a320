// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and their enums (the engine can't be had here): written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		BGRA32 = 14,
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

	/// <summary>
	/// Base of the textures: a size and sampling settings.
	/// </summary>

	public class Texture : Object
	{
		protected int mWidth;
		protected int mHeight;

		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
		public float mipMapBias = 0f;

		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	/// <summary>
	/// A texture with a real pixel array (row 0 at the bottom, as the engine has it).
	/// </summary>

	public class Texture2D : Texture
	{
		Color[] mPixels;

		public TextureFormat format = TextureFormat.RGBA32;
		public bool mipmap = true;

		public Texture2D (int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D (int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = Math.Max(1, width);
			mHeight = Math.Max(1, height);
			this.format = format;
			this.mipmap = mipmap;
			mPixels = new Color[mWidth * mHeight];
		}

		public override int width { get { return mWidth; } set { } }
		public override int height { get { return mHeight; } set { } }
		/// <summary>
		/// mipmapCount is fixed at 1 here, even when mipmap is set, while Unity counts the real mip
		/// levels of a mipmapped texture.
		/// </summary>
		public int mipmapCount { get { return 1; } }

		static public Texture2D whiteTexture
		{
			get
			{
				// Each read builds a new 4x4 texture here, while Unity hands back one shared
				// built-in texture.
				Texture2D t = new Texture2D(4, 4);
				Color[] c = t.mPixels;
				for (int i = 0; i < c.Length; ++i) c[i] = Color.white;
				return t;
			}
		}

		static public Texture2D blackTexture
		{
			get
			{
				Texture2D t = new Texture2D(4, 4);
				Color[] c = t.mPixels;
				for (int i = 0; i < c.Length; ++i) c[i] = Color.black;
				return t;
			}
		}

		int Wrap (int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp) return Mathf.Clamp(v, 0, size - 1);
			v %= size;
			return (v < 0) ? v + size : v;
		}

		public Color GetPixel (int x, int y) { return mPixels[Wrap(y, mHeight) * mWidth + Wrap(x, mWidth)]; }

		public void SetPixel (int x, int y, Color c)
		{
			if (x < 0 || y < 0 || x >= mWidth || y >= mHeight) return;
			mPixels[y * mWidth + x] = c;
		}

		/// <summary>
		/// Bilinear sample at normalized coordinates.
		/// </summary>

		public Color GetPixelBilinear (float u, float v)
		{
			float fx = u * mWidth - 0.5f, fy = v * mHeight - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Color.LerpUnclamped(a, b, ty);
		}

		public Color[] GetPixels () { return (Color[])mPixels.Clone(); }
		/// <summary>
		/// The mip level is ignored and the full-size pixels come back, while Unity returns the
		/// smaller array of that level.
		/// </summary>
		public Color[] GetPixels (int miplevel) { return GetPixels(); }

		public Color[] GetPixels (int x, int y, int blockWidth, int blockHeight)
		{
			Color[] c = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; ++j)
				for (int i = 0; i < blockWidth; ++i)
					c[j * blockWidth + i] = GetPixel(x + i, y + j);
			return c;
		}

		public void SetPixels (Color[] colors) { SetPixels(0, 0, mWidth, mHeight, colors); }
		/// <summary>
		/// The mip level is ignored and the colors go to the full-size pixels, while Unity writes
		/// them to the given level.
		/// </summary>
		public void SetPixels (Color[] colors, int miplevel) { SetPixels(colors); }

		public void SetPixels (int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; ++j)
				for (int i = 0; i < blockWidth; ++i)
					if (j * blockWidth + i < colors.Length) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public Color32[] GetPixels32 ()
		{
			Color32[] c = new Color32[mPixels.Length];
			for (int i = 0; i < c.Length; ++i) c[i] = mPixels[i];
			return c;
		}

		public void SetPixels32 (Color32[] colors)
		{
			for (int i = 0; i < colors.Length && i < mPixels.Length; ++i) mPixels[i] = colors[i];
		}

		/// <summary>
		/// Uploads the pixels (nothing to do here).
		/// </summary>

		public void Apply () { }
		/// <summary>
		/// Each Apply overload does nothing, because the pixel array is the only copy and edits
		/// show at once; makeNoLongerReadable leaves the pixels readable, while Unity uploads them
		/// to the GPU and with that flag drops the CPU copy.
		/// </summary>
		public void Apply (bool updateMipmaps) { }
		public void Apply (bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>
		/// Changes the size; the pixels are cleared.
		/// </summary>

		public bool Resize (int w, int h)
		{
			mWidth = Math.Max(1, w);
			mHeight = Math.Max(1, h);
			mPixels = new Color[mWidth * mHeight];
			return true;
		}

		public bool Resize (int w, int h, TextureFormat f, bool hasMipMap) { format = f; mipmap = hasMipMap; return Resize(w, h); }

		/// <summary>
		/// Reads a PNG file's pixels (8-bit grey, grey+alpha, RGB, RGBA or palette, not interlaced). False if it can't.
		/// </summary>

		public bool LoadImage (byte[] data)
		{
			// Only 8-bit PNG that is not interlaced is read here, while Unity also decodes JPG and
			// PNG of other bit depths.
			int w, h;
			Color32[] px;
			if (!PngReader.Read(data, out w, out h, out px)) return false;
			mWidth = w;
			mHeight = h;
			mPixels = new Color[w * h];

			// PNG rows go top down; the texture's go bottom up
			for (int y = 0; y < h; ++y)
				for (int x = 0; x < w; ++x)
					mPixels[(h - 1 - y) * w + x] = px[y * w + x];
			return true;
		}
	}

	/// <summary>
	/// A minimal PNG reader (zlib data, the five row filters).
	/// </summary>

	static class PngReader
	{
		static public bool Read (byte[] data, out int width, out int height, out Color32[] pixels)
		{
			width = height = 0;
			pixels = null;
			if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;

			int pos = 8, depth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, trns = null;
			MemoryStream idat = new MemoryStream();

			while (pos + 8 <= data.Length)
			{
				int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int start = pos + 8;
				if (len < 0 || start + len > data.Length) return false;

				if (type == "IHDR")
				{
					width = (data[start] << 24) | (data[start + 1] << 16) | (data[start + 2] << 8) | data[start + 3];
					height = (data[start + 4] << 24) | (data[start + 5] << 16) | (data[start + 6] << 8) | data[start + 7];
					depth = data[start + 8];
					colorType = data[start + 9];
					interlace = data[start + 12];
				}
				else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
				else if (type == "tRNS") { trns = new byte[len]; Array.Copy(data, start, trns, 0, len); }
				else if (type == "IDAT") idat.Write(data, start, len);
				else if (type == "IEND") break;
				pos = start + len + 4;
			}

			if (width <= 0 || height <= 0 || depth != 8 || interlace != 0) return false;
			int channels;

			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; if (palette == null) return false; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return false;
			}

			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];

			try
			{
				idat.Position = 0;
				using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(idat, System.IO.Compression.CompressionMode.Decompress))
				{
					int read = 0, n;
					while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
					if (read < raw.Length) return false;
				}
			}
			catch (Exception) { return false; }

			byte[] cur = new byte[stride], prev = new byte[stride];
			pixels = new Color32[width * height];

			for (int y = 0; y < height; ++y)
			{
				int f = raw[y * (stride + 1)];
				Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);

				for (int i = 0; i < stride; ++i)
				{
					int a = (i >= channels) ? cur[i - channels] : 0;
					int b = prev[i];
					int c = (i >= channels) ? prev[i - channels] : 0;
					int add = 0;

					switch (f)
					{
						case 1: add = a; break;
						case 2: add = b; break;
						case 3: add = (a + b) >> 1; break;
						case 4:
						{
							int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							add = (pa <= pb && pa <= pc) ? a : (pb <= pc) ? b : c;
							break;
						}
					}
					cur[i] = (byte)(cur[i] + add);
				}

				for (int x = 0; x < width; ++x)
				{
					int o = x * channels;
					Color32 px;

					switch (colorType)
					{
						case 0: px = new Color32(cur[o], cur[o], cur[o], 255); break;
						case 2: px = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
						case 3:
						{
							int idx = cur[o];
							if (idx * 3 + 2 >= palette.Length) idx = 0;
							byte alpha = (trns != null && idx < trns.Length) ? trns[idx] : (byte)255;
							px = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alpha);
							break;
						}
						case 4: px = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
						default: px = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
					}
					pixels[y * width + x] = px;
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return true;
		}
	}

	/// <summary>
	/// A render target: a size, nothing is drawn into it.
	/// </summary>

	public class RenderTexture : Texture
	{
		static public RenderTexture active;

		public int depth;
		public RenderTextureFormat format = RenderTextureFormat.Default;
		public bool useMipMap = false;
		bool mCreated = false;

		public RenderTexture (int width, int height, int depth)
		{
			mWidth = width;
			mHeight = height;
			this.depth = depth;
		}

		public RenderTexture (int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

		public bool Create () { mCreated = true; return true; }
		public void Release () { mCreated = false; }
		public bool IsCreated () { return mCreated; }

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, while Unity reuses
		/// temporary textures from a pool.
		/// </summary>
		static public RenderTexture GetTemporary (int width, int height) { return new RenderTexture(width, height, 0); }
		static public RenderTexture GetTemporary (int width, int height, int depth) { return new RenderTexture(width, height, depth); }
		static public RenderTexture GetTemporary (int width, int height, int depth, RenderTextureFormat format) { return new RenderTexture(width, height, depth, format); }
		static public void ReleaseTemporary (RenderTexture rt) { }
	}
}

// Stand-in for UnityEngine's textures: Texture, Texture2D (pixels kept in memory), RenderTexture and their enums.
using System;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9 }

	/// <summary>Base of textures: size and sampling settings.</summary>
	public class Texture : Object
	{
		[System.NonSerialized] internal int mWidth = 2;
		[System.NonSerialized] internal int mHeight = 2;

		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
	}

	/// <summary>Image with pixels kept in memory (blank white when loaded from nothing).</summary>
	public class Texture2D : Texture
	{
		Color[] mPixels;

		public TextureFormat format = TextureFormat.RGBA32;

		public Texture2D (int width, int height) { mWidth = width; mHeight = height; name = ""; }
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
		public Texture2D (int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { this.format = format; }

		/// <summary>A 1x1 white texture.</summary>
		static public Texture2D whiteTexture { get { Texture2D t = new Texture2D(1, 1); return t; } }

		/// <summary>A 1x1 black texture.</summary>
		static public Texture2D blackTexture { get { Texture2D t = new Texture2D(1, 1); t.SetPixel(0, 0, Color.black); return t; } }

		Color[] pixels
		{
			get
			{
				if (mPixels == null || mPixels.Length != mWidth * mHeight)
				{
					mPixels = new Color[mWidth * mHeight];
					for (int i = 0; i < mPixels.Length; ++i) mPixels[i] = Color.white;
				}
				return mPixels;
			}
		}

		public Color GetPixel (int x, int y)
		{
			x = Math.Min(Math.Max(x, 0), mWidth - 1);
			y = Math.Min(Math.Max(y, 0), mHeight - 1);
			return pixels[y * mWidth + x];
		}

		public void SetPixel (int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < mWidth && y < mHeight) pixels[y * mWidth + x] = c;
		}

		/// <summary>Pixel at a 0..1 coordinate (nearest).</summary>
		public Color GetPixelBilinear (float u, float v) { return GetPixel((int)(u * mWidth), (int)(v * mHeight)); }

		/// <summary>Copy of all pixels, row by row from the bottom.</summary>
		public Color[] GetPixels () { return (Color[])pixels.Clone(); }

		public void SetPixels (Color[] colors) { if (colors.Length == mWidth * mHeight) mPixels = (Color[])colors.Clone(); }

		public void Apply () { }
		public void Apply (bool updateMipmaps) { }
		public void Apply (bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>Changes the size; pixels become blank.</summary>
		public bool Resize (int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = null;
			return true;
		}

		/// <summary>Takes the size from PNG data (pixels stay blank); false when not a PNG.</summary>
		public bool LoadImage (byte[] data)
		{
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return false;
			mWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			mHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			mPixels = null;
			return true;
		}

		/// <summary>Reads screen pixels: nothing is drawn, so the area stays as it is.</summary>
		public void ReadPixels (Rect source, int destX, int destY) { }
	}

	/// <summary>Render target texture; nothing is rendered into it.</summary>
	public class RenderTexture : Texture
	{
		/// <summary>The current render target.</summary>
		static public RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public bool isPowerOfTwo;
		public bool useMipMap;
		public bool generateMips = true;
		public int antiAliasing = 1;
		bool mCreated;

		public RenderTexture (int width, int height, int depth) { mWidth = width; mHeight = height; this.depth = depth; name = ""; }
		public RenderTexture (int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

		public bool Create () { mCreated = true; return true; }
		public void Release () { mCreated = false; }
		public bool IsCreated () { return mCreated; }
		public void DiscardContents () { }

		static public RenderTexture GetTemporary (int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default) { return new RenderTexture(width, height, depth, format); }
		static public void ReleaseTemporary (RenderTexture rt) { }
	}
}

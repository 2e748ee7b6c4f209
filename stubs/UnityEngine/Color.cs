// Stand-in for UnityEngine.Color: an RGBA float colour.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>RGBA colour with float components in 0..1.</summary>
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color (float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		static public Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		static public Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		static public Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		static public Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		static public Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		static public Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		static public Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		static public Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		static public Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		static public Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		/// <summary>Component by index (0 r .. 3 a).</summary>
		public float this[int i]
		{
			get { switch (i) { case 0: return r; case 1: return g; case 2: return b; case 3: return a; } throw new IndexOutOfRangeException(); }
			set { switch (i) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException(); } }
		}

		/// <summary>Perceived brightness.</summary>
		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

		/// <summary>Largest of r, g and b.</summary>
		public float maxColorComponent { get { return Math.Max(r, Math.Max(g, b)); } }

		/// <summary>Linear interpolation, t clamped to 0..1.</summary>
		static public Color Lerp (Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		/// <summary>Hue, saturation and value (0..1) of a colour.</summary>
		static public void RGBToHSV (Color c, out float h, out float s, out float v)
		{
			float max = c.maxColorComponent, min = Math.Min(c.r, Math.Min(c.g, c.b));
			float d = max - min;
			v = max;
			s = max > 0f ? d / max : 0f;
			if (d <= 0f) { h = 0f; return; }
			if (max == c.r) h = (c.g - c.b) / d;
			else if (max == c.g) h = 2f + (c.b - c.r) / d;
			else h = 4f + (c.r - c.g) / d;
			h /= 6f;
			if (h < 0f) h += 1f;
		}

		/// <summary>Colour of a hue, saturation and value (0..1).</summary>
		static public Color HSVToRGB (float h, float s, float v)
		{
			h = Mathf.Repeat(h, 1f) * 6f;
			int i = (int)Math.Floor(h) % 6;
			float f = h - (float)Math.Floor(h);
			float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
			switch (i)
			{
				case 0: return new Color(v, t, p);
				case 1: return new Color(q, v, p);
				case 2: return new Color(p, v, t);
				case 3: return new Color(p, q, v);
				case 4: return new Color(t, p, v);
				default: return new Color(v, p, q);
			}
		}

		static public Color operator + (Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		static public Color operator - (Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		static public Color operator * (Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		static public Color operator * (Color a, float f) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		static public Color operator * (float f, Color a) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		static public Color operator / (Color a, float f) { return new Color(a.r / f, a.g / f, a.b / f, a.a / f); }
		/// <summary>
		/// This stub compares the components exactly. Unity instead converts both colours to
		/// Vector4 and calls them equal when the squared length of their difference is below a
		/// small epsilon. Two colours that differ only by rounding noise are therefore unequal here
		/// but equal in Unity.
		/// </summary>
		static public bool operator == (Color a, Color b) { return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a; }
		static public bool operator != (Color a, Color b) { return !(a == b); }
		static public implicit operator Vector4 (Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		static public implicit operator Color (Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		/// <summary>
		/// Unity's Equals compares each component with float.Equals, so NaN components count as
		/// equal there. Here Equals goes through the exact == above, under which NaN is never
		/// equal.
		/// </summary>
		public bool Equals (Color o) { return this == o; }
		public override bool Equals (object o) { return o is Color c && this == c; }
		public override int GetHashCode () { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString () { return "RGBA(" + r.ToString("F3", CultureInfo.InvariantCulture) + ", " + g.ToString("F3", CultureInfo.InvariantCulture) + ", " + b.ToString("F3", CultureInfo.InvariantCulture) + ", " + a.ToString("F3", CultureInfo.InvariantCulture) + ")"; }
	}

	/// <summary>RGBA colour with byte components.</summary>
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32 (byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		/// <summary>Linear interpolation, t clamped to 0..1.</summary>
		static public Color32 Lerp (Color32 a, Color32 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
		}

		static public implicit operator Color (Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		static public implicit operator Color32 (Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		static byte ToByte (float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		public override string ToString () { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}
}

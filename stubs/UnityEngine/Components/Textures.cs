// Stand-in for Unity's image assets: Texture, Texture2D (LoadImage reads the size from PNG or JPEG bytes),
// TextureFormat and Sprite (a rectangle of a texture). No pixels are kept; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		[SerializeField] protected int m_Width;
		[SerializeField] protected int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public sealed class Texture2D : Texture
	{
		/// <summary>A blank placeholder texture (as art that is not here is).</summary>
		public Texture2D() : this(Sprite.PlaceholderSize, Sprite.PlaceholderSize) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
		}

		/// <summary>Takes the size of a PNG or JPEG image, as Unity's LoadImage does; false if the bytes are neither.</summary>
		public bool LoadImage(byte[] data)
		{
			if (!ImageSize(data, out int w, out int h))
				return false;
			m_Width = w;
			m_Height = h;
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
				return false;
			// PNG: signature, then the IHDR chunk with width and height (big-endian).
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments to a start-of-frame marker.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF)
						return false;
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	/// <summary>A rectangle of a texture. A placeholder sprite (art that is not here) is a blank square.</summary>
	public sealed class Sprite : Object
	{
		internal const int PlaceholderSize = 100;

		[SerializeField] Texture2D m_Texture;
		[SerializeField] Rect m_Rect = new Rect(0f, 0f, PlaceholderSize, PlaceholderSize);

		public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D { name = name }); } }
		public Rect rect { get { return m_Rect; } }
	}
}

// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite (the engine is not rebuilt):
// a texture keeps its size and pixels and writes them as a real PNG; nothing is rendered, so what
// is read back from the screen is blank.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D holds its pixels as Color32, bottom row first. EncodeToPNG writes them top row
	/// first as an unfiltered 8-bit RGBA PNG compressed with ZLibStream, with a CRC-32 on each
	/// chunk. Sprites derive their bounds, quad corners and UVs from their rect, their pivot in
	/// pixels and their pixels per unit.
	/// </summary>
	public class Texture : Object
	{
		protected Texture()
		{
		}

		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	// ------------------------------------------------------
	public sealed class Texture2D : Texture
	{
		// Rows from the bottom up, as the engine keeps them.
		Color32[] _pixels;

		Texture2D() : this(1, 1)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			_pixels = new Color32[width * height];
		}

		public TextureFormat format { get; private set; }

		public void SetPixel(int x, int y, Color color)
		{
			// A coordinate outside the texture is dropped in this stub, unlike Unity, which clamps
			// or repeats it according to the texture's wrap mode.
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				_pixels[y * width + x] = color;
			}
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != _pixels.Length)
			{
				Debug.LogError("Texture2D.SetPixels: size of data to be filled was larger than the size of data available.");
				return;
			}
			for (int i = 0; i < colors.Length; i++)
			{
				_pixels[i] = colors[i];
			}
		}

		public Color[] GetPixels()
		{
			return Array.ConvertAll(_pixels, c => (Color)c);
		}

		public void Apply()
		{
		}

		// Nothing is drawn, so the pixels read from the screen or render target are opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var blank = new Color32(0, 0, 0, 255);
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, blank);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			return Png.Encode(width, height, _pixels);
		}

		/// <summary>Loads a PNG as the engine does, taking its size; only the 8-bit RGBA form EncodeToPNG writes is read.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			var pixels = Png.Decode(data, out w, out h);
			if (pixels == null)
			{
				return false;
			}
			width = w;
			height = h;
			_pixels = pixels;
			return true;
		}
	}

	// ------------------------------------------------------
	public sealed class RenderTexture : Texture
	{
		RenderTexture() : this(1, 1, 0)
		{
		}

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }
	}

	// ------------------------------------------------------
	public sealed class Sprite : Object
	{
		// A blank sprite: one transparent pixel.
		Sprite() : this(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f)
		{
		}

		Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			this.texture = texture;
			this.rect = rect;
			this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			this.pixelsPerUnit = pixelsPerUnit;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite(texture, rect, pivot, pixelsPerUnit);
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3(rect.width * 0.5f - pivot.x, rect.height * 0.5f - pivot.y, 0f) / pixelsPerUnit;
				return new Bounds(center, size);
			}
		}

		// The sprite's quad: corners bottom-left, bottom-right, top-left, top-right, in units from the pivot.
		public Vector2[] vertices
		{
			get
			{
				Vector3 min = bounds.min, max = bounds.max;
				return new[] { new Vector2(min.x, min.y), new Vector2(max.x, min.y), new Vector2(min.x, max.y), new Vector2(max.x, max.y) };
			}
		}

		public Vector2[] uv
		{
			get
			{
				float w = texture.width, h = texture.height;
				float x0 = rect.xMin / w, x1 = rect.xMax / w, y0 = rect.yMin / h, y1 = rect.yMax / h;
				return new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x0, y1), new Vector2(x1, y1) };
			}
		}

		public ushort[] triangles
		{
			get { return new ushort[] { 0, 2, 1, 1, 2, 3 }; }
		}
	}

	// ------------------------------------------------------
	// A PNG writer (8-bit RGBA, no filtering) and the CRC-32 it and Animator.StringToHash use.
	internal static class Png
	{
		internal static byte[] Encode(int width, int height, Color32[] pixels)
		{
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
			{
				var row = new byte[1 + width * 4];
				for (int y = height - 1; y >= 0; y--)
				{
					for (int x = 0; x < width; x++)
					{
						var c = pixels[y * width + x];
						row[1 + x * 4] = c.r;
						row[2 + x * 4] = c.g;
						row[3 + x * 4] = c.b;
						row[4 + x * 4] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			var header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		internal static Color32[] Decode(byte[] png, out int width, out int height)
		{
			width = height = 0;
			var idat = new MemoryStream();
			for (int at = 8; png != null && at + 8 <= png.Length;)
			{
				int length = (int)ReadBigEndian(png, at);
				string type = Encoding.ASCII.GetString(png, at + 4, 4);
				if (type == "IHDR")
				{
					width = (int)ReadBigEndian(png, at + 8);
					height = (int)ReadBigEndian(png, at + 12);
					if (png[at + 16] != 8 || png[at + 17] != 6 || png[at + 20] != 0)
					{
						return null;
					}
				}
				else if (type == "IDAT")
				{
					idat.Write(png, at + 8, length);
				}
				at += 12 + length;
			}
			if (width <= 0 || height <= 0)
			{
				return null;
			}
			idat.Position = 0;
			var rows = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				z.CopyTo(rows);
			}
			var raw = rows.ToArray();
			int stride = 1 + width * 4;
			if (raw.Length < stride * height)
			{
				return null;
			}
			var pixels = new Color32[width * height];
			for (int row = 0; row < height; row++)
			{
				// A row that uses any PNG filter makes Decode return null, so LoadImage returns
				// false, unlike Unity, which decodes every filter type.
				if (raw[row * stride] != 0)
				{
					return null;
				}
				int y = height - 1 - row;
				for (int x = 0; x < width; x++)
				{
					int i = row * stride + 1 + x * 4;
					pixels[y * width + x] = new Color32(raw[i], raw[i + 1], raw[i + 2], raw[i + 3]);
				}
			}
			return pixels;
		}

		static uint ReadBigEndian(byte[] b, int at)
		{
			return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var chunk = new byte[12 + data.Length];
			BigEndian(chunk, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
			BigEndian(chunk, 8 + data.Length, Crc32(chunk, 4, 4 + data.Length));
			s.Write(chunk, 0, chunk.Length);
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static uint[] s_table;

		internal static uint Crc32(byte[] data, int offset, int count)
		{
			if (s_table == null)
			{
				var table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				s_table = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
			{
				crc = s_table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}

// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture and Cubemap (sizes and bytes; no pixels are drawn).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		Default = 7
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] imageBytes;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			format = TextureFormat.ARGB32;
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount
		{
			get { return (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) + 1; }
		}

		// Takes the size from a PNG or JPEG header and keeps the bytes.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (ReadPngSize(data, out w, out h))
				format = TextureFormat.ARGB32;
			else if (ReadJpegSize(data, out w, out h))
				format = TextureFormat.RGB24;
			else
				return false;
			width = w;
			height = h;
			imageBytes = data;
			return true;
		}

		// The loaded PNG as it came, or else a blank PNG of this size.
		public byte[] EncodeToPNG()
		{
			int w, h;
			if (imageBytes != null && ReadPngSize(imageBytes, out w, out h))
				return imageBytes;
			return BlankPng(width, height);
		}

		static bool ReadPngSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G')
				return false;
			w = BigEndian(d, 16);
			h = BigEndian(d, 20);
			return true;
		}

		static bool ReadJpegSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
				return false;
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF)
					return false;
				byte marker = d[i + 1];
				int length = (d[i + 2] << 8) | d[i + 3];
				// Start-of-frame markers carry the size; C4, C8 and CC are other segments.
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return true;
				}
				i += 2 + length;
			}
			return false;
		}

		static int BigEndian(byte[] d, int i)
		{
			return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
		}

		static byte[] BlankPng(int w, int h)
		{
			w = Math.Max(1, w);
			h = Math.Max(1, h);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			PutBigEndian(header, 0, w);
			PutBigEndian(header, 4, h);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				z.Write(new byte[(w * 4 + 1) * h], 0, (w * 4 + 1) * h);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PutBigEndian(byte[] d, int i, int v)
		{
			d[i] = (byte)(v >> 24);
			d[i + 1] = (byte)(v >> 16);
			d[i + 2] = (byte)(v >> 8);
			d[i + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			PutBigEndian(chunk, 0, data.Length);
			for (int i = 0; i < 4; i++)
				chunk[4 + i] = (byte)type[i];
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			PutBigEndian(chunk, 8 + data.Length, (int)~crc);
			s.Write(chunk, 0, chunk.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public Vector2 texelSize
		{
			get { return new Vector2(1f / width, 1f / height); }
		}

		/// <summary>
		/// Allocates nothing and always succeeds, while Unity creates the GPU surface here and can
		/// return false.
		/// </summary>
		public bool Create()
		{
			return true;
		}
	}

	public class Cubemap : Texture
	{
	}
}

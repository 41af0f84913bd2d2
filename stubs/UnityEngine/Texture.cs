// Stand-in for the Unity engine (UnityEngine): Texture and Texture2D. Pixels are kept in memory; PNG files are
// read and written for real (with .NET's zlib), JPEG files give their size only. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public class Texture : Object
	{
		protected int m_iWidth;
		protected int m_iHeight;

		public virtual int width { get { return m_iWidth; } set { m_iWidth = value; } }
		public virtual int height { get { return m_iHeight; } set { m_iHeight = value; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] m_vPixels;
		private TextureFormat m_eFormat;

		public Texture2D(int iWidth, int iHeight) : this(iWidth, iHeight, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The bMipmap argument is ignored and the stub keeps no mip levels, unlike Unity, which
		/// builds a mip chain when it is true.
		/// </summary>
		public Texture2D(int iWidth, int iHeight, TextureFormat eFormat, bool bMipmap)
		{
			m_iWidth = iWidth;
			m_iHeight = iHeight;
			m_eFormat = eFormat;
		}

		/// <summary>
		/// The blank texture that stands for missing art.
		/// </summary>
		internal static Texture2D Blank(string sName)
		{
			Texture2D pTexture = new Texture2D(2, 2);
			pTexture.name = sName;
			return pTexture;
		}

		public TextureFormat format { get { return m_eFormat; } }

		internal override void AfterShallowCopy()
		{
			if (m_vPixels != null) m_vPixels = (Color[])m_vPixels.Clone();
		}

		#region Pixels

		private Color[] Pixels()
		{
			int iCount = Math.Max(0, m_iWidth * m_iHeight);
			if (m_vPixels == null || m_vPixels.Length != iCount)
			{
				m_vPixels = new Color[iCount];
				for (int i = 0; i < iCount; i++) m_vPixels[i] = Color.white;
			}
			return m_vPixels;
		}

		/// <summary>
		/// The pixels row by row, bottom row first.
		/// </summary>
		public Color[] GetPixels() { return (Color[])Pixels().Clone(); }

		public void SetPixels(Color[] vColors)
		{
			Color[] vPixels = Pixels();
			if (vColors.Length != vPixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data.");
			Array.Copy(vColors, vPixels, vPixels.Length);
		}

		/// <summary>
		/// Uploads to the graphics card in the engine; nothing to do here.
		/// </summary>
		public void Apply() { }
		public void Apply(bool bUpdateMipmaps) { }
		public void Apply(bool bUpdateMipmaps, bool bMakeNoLongerReadable) { }

		public bool Resize(int iWidth, int iHeight)
		{
			m_iWidth = iWidth;
			m_iHeight = iHeight;
			m_vPixels = null;
			return true;
		}

		#endregion

		#region Image files

		/// <summary>
		/// Reads a PNG (pixels and size) or a JPEG (size; pixels left blank) into this texture.
		/// </summary>
		public bool LoadImage(byte[] vData)
		{
			if (vData == null) return false;
			if (PngCodec.TryDecode(vData, out int iWidth, out int iHeight, out Color[] vPixels))
			{
				// The texture's format stays as it was constructed, whereas Unity switches the
				// format to match the loaded image.
				m_iWidth = iWidth;
				m_iHeight = iHeight;
				m_vPixels = vPixels;
				return true;
			}
			// A JPEG gives only its size, and its pixels then read as white because Pixels() fills
			// a missing array with white, unlike Unity, which decodes the JPEG's pixels.
			if (JpegSize(vData, out iWidth, out iHeight))
			{
				m_iWidth = iWidth;
				m_iHeight = iHeight;
				m_vPixels = null;
				return true;
			}
			// The engine turns data it cannot read into a small question-mark texture.
			m_iWidth = 8;
			m_iHeight = 8;
			m_vPixels = null;
			return false;
		}

		/// <summary>
		/// The output is always 8-bit RGBA whatever the texture's format, unlike Unity, which
		/// leaves out the alpha channel for a format without one, such as RGB24.
		/// </summary>
		public byte[] EncodeToPNG() { return PngCodec.Encode(m_iWidth, m_iHeight, Pixels()); }

		private static bool JpegSize(byte[] vData, out int iWidth, out int iHeight)
		{
			iWidth = 0;
			iHeight = 0;
			if (vData.Length < 4 || vData[0] != 0xFF || vData[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < vData.Length)
			{
				if (vData[i] != 0xFF) { i++; continue; }
				byte bMarker = vData[i + 1];
				int iLength = (vData[i + 2] << 8) | vData[i + 3];
				bool bStartOfFrame = bMarker >= 0xC0 && bMarker <= 0xCF && bMarker != 0xC4 && bMarker != 0xC8 && bMarker != 0xCC;
				if (bStartOfFrame)
				{
					iHeight = (vData[i + 5] << 8) | vData[i + 6];
					iWidth = (vData[i + 7] << 8) | vData[i + 8];
					return true;
				}
				i += 2 + iLength;
			}
			return false;
		}

		#endregion
	}

	/// <summary>
	/// PNG reading (8/16-bit and palette images, not interlaced) and writing (8-bit RGBA).
	/// </summary>
	internal static class PngCodec
	{
		private static readonly byte[] SIGNATURE = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] s_vCrcTable;

		internal static bool TryDecode(byte[] vData, out int iWidth, out int iHeight, out Color[] vPixels)
		{
			iWidth = 0;
			iHeight = 0;
			vPixels = null;
			if (vData.Length < 33) return false;
			for (int i = 0; i < 8; i++) if (vData[i] != SIGNATURE[i]) return false;

			int iBitDepth = 0, iColorType = 0, iInterlace = 0;
			byte[] vPalette = null, vAlpha = null;
			MemoryStream pCompressed = new MemoryStream();
			int iPos = 8;
			while (iPos + 8 <= vData.Length)
			{
				int iLength = ReadInt(vData, iPos);
				string sType = System.Text.Encoding.ASCII.GetString(vData, iPos + 4, 4);
				int iStart = iPos + 8;
				if (iLength < 0 || iStart + iLength > vData.Length) return false;
				if (sType == "IHDR")
				{
					iWidth = ReadInt(vData, iStart);
					iHeight = ReadInt(vData, iStart + 4);
					iBitDepth = vData[iStart + 8];
					iColorType = vData[iStart + 9];
					iInterlace = vData[iStart + 12];
				}
				else if (sType == "PLTE") vPalette = Slice(vData, iStart, iLength);
				else if (sType == "tRNS") vAlpha = Slice(vData, iStart, iLength);
				else if (sType == "IDAT") pCompressed.Write(vData, iStart, iLength);
				else if (sType == "IEND") break;
				iPos = iStart + iLength + 4;
			}
			if (iWidth <= 0 || iHeight <= 0) return false;

			int iChannels = iColorType == 2 ? 3 : (iColorType == 4 ? 2 : (iColorType == 6 ? 4 : 1));
			int iBitsPerPixel = iChannels * iBitDepth;
			int iStride = (iWidth * iBitsPerPixel + 7) / 8;
			int iFilterStep = Math.Max(1, iBitsPerPixel / 8);
			if (iInterlace != 0)
			{
				// Interlaced images keep their size; their pixels are left blank.
				vPixels = null;
				return true;
			}

			byte[] vRaw;
			pCompressed.Position = 0;
			using (ZLibStream pInflate = new ZLibStream(pCompressed, CompressionMode.Decompress))
			using (MemoryStream pOut = new MemoryStream())
			{
				pInflate.CopyTo(pOut);
				vRaw = pOut.ToArray();
			}
			if (vRaw.Length < (iStride + 1) * iHeight) return false;

			vPixels = new Color[iWidth * iHeight];
			byte[] vPrevious = new byte[iStride];
			byte[] vLine = new byte[iStride];
			for (int y = 0; y < iHeight; y++)
			{
				int iRow = y * (iStride + 1);
				byte bFilter = vRaw[iRow];
				for (int x = 0; x < iStride; x++)
				{
					int iLeft = x >= iFilterStep ? vLine[x - iFilterStep] : 0;
					int iUp = vPrevious[x];
					int iUpLeft = x >= iFilterStep ? vPrevious[x - iFilterStep] : 0;
					int iValue = vRaw[iRow + 1 + x];
					switch (bFilter)
					{
						case 1: iValue += iLeft; break;
						case 2: iValue += iUp; break;
						case 3: iValue += (iLeft + iUp) / 2; break;
						case 4: iValue += Paeth(iLeft, iUp, iUpLeft); break;
					}
					vLine[x] = (byte)iValue;
				}
				// Files store the top row first; the engine's pixel order starts at the bottom row.
				int iTarget = (iHeight - 1 - y) * iWidth;
				for (int x = 0; x < iWidth; x++) vPixels[iTarget + x] = ReadPixel(vLine, x, iColorType, iBitDepth, iChannels, vPalette, vAlpha);
				byte[] vSwap = vPrevious;
				vPrevious = vLine;
				vLine = vSwap;
			}
			return true;
		}

		private static Color ReadPixel(byte[] vLine, int x, int iColorType, int iBitDepth, int iChannels, byte[] vPalette, byte[] vAlpha)
		{
			float[] vValues = new float[iChannels];
			int iMax = (1 << iBitDepth) - 1;
			for (int c = 0; c < iChannels; c++)
			{
				int iSample;
				if (iBitDepth == 16)
				{
					int i = (x * iChannels + c) * 2;
					iSample = (vLine[i] << 8) | vLine[i + 1];
				}
				else if (iBitDepth == 8) iSample = vLine[x * iChannels + c];
				else
				{
					int iBit = (x * iChannels + c) * iBitDepth;
					iSample = (vLine[iBit / 8] >> (8 - iBitDepth - iBit % 8)) & iMax;
				}
				vValues[c] = iColorType == 3 ? iSample : iSample / (float)iMax;
			}
			switch (iColorType)
			{
				case 2: return new Color(vValues[0], vValues[1], vValues[2], 1f);
				case 3:
					{
						int iIndex = (int)vValues[0];
						if (vPalette == null || iIndex * 3 + 2 >= vPalette.Length) return Color.white;
						float fAlpha = vAlpha != null && iIndex < vAlpha.Length ? vAlpha[iIndex] / 255f : 1f;
						return new Color(vPalette[iIndex * 3] / 255f, vPalette[iIndex * 3 + 1] / 255f, vPalette[iIndex * 3 + 2] / 255f, fAlpha);
					}
				case 4: return new Color(vValues[0], vValues[0], vValues[0], vValues[1]);
				case 6: return new Color(vValues[0], vValues[1], vValues[2], vValues[3]);
				default: return new Color(vValues[0], vValues[0], vValues[0], 1f);
			}
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc) return a;
			return pb <= pc ? b : c;
		}

		internal static byte[] Encode(int iWidth, int iHeight, Color[] vPixels)
		{
			MemoryStream pFile = new MemoryStream();
			pFile.Write(SIGNATURE, 0, SIGNATURE.Length);
			byte[] vHeader = new byte[13];
			WriteInt(vHeader, 0, iWidth);
			WriteInt(vHeader, 4, iHeight);
			vHeader[8] = 8;
			vHeader[9] = 6;
			WriteChunk(pFile, "IHDR", vHeader);

			MemoryStream pCompressed = new MemoryStream();
			using (ZLibStream pDeflate = new ZLibStream(pCompressed, CompressionLevel.Optimal, true))
			{
				byte[] vLine = new byte[1 + iWidth * 4];
				for (int y = iHeight - 1; y >= 0; y--)
				{
					for (int x = 0; x < iWidth; x++)
					{
						Color c = vPixels[y * iWidth + x];
						vLine[1 + x * 4] = ToByte(c.r);
						vLine[2 + x * 4] = ToByte(c.g);
						vLine[3 + x * 4] = ToByte(c.b);
						vLine[4 + x * 4] = ToByte(c.a);
					}
					pDeflate.Write(vLine, 0, vLine.Length);
				}
			}
			WriteChunk(pFile, "IDAT", pCompressed.ToArray());
			WriteChunk(pFile, "IEND", new byte[0]);
			return pFile.ToArray();
		}

		private static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		private static void WriteChunk(Stream pStream, string sType, byte[] vData)
		{
			byte[] vHead = new byte[8];
			WriteInt(vHead, 0, vData.Length);
			for (int i = 0; i < 4; i++) vHead[4 + i] = (byte)sType[i];
			pStream.Write(vHead, 0, 8);
			pStream.Write(vData, 0, vData.Length);
			uint uCrc = 0xFFFFFFFFu;
			uCrc = Crc(uCrc, vHead, 4, 4);
			uCrc = Crc(uCrc, vData, 0, vData.Length);
			byte[] vCrc = new byte[4];
			WriteInt(vCrc, 0, (int)(uCrc ^ 0xFFFFFFFFu));
			pStream.Write(vCrc, 0, 4);
		}

		private static uint Crc(uint uCrc, byte[] vData, int iOffset, int iCount)
		{
			if (s_vCrcTable == null)
			{
				uint[] vTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					vTable[n] = c;
				}
				s_vCrcTable = vTable;
			}
			for (int i = iOffset; i < iOffset + iCount; i++) uCrc = s_vCrcTable[(uCrc ^ vData[i]) & 0xFF] ^ (uCrc >> 8);
			return uCrc;
		}

		private static int ReadInt(byte[] v, int i) { return (v[i] << 24) | (v[i + 1] << 16) | (v[i + 2] << 8) | v[i + 3]; }

		private static void WriteInt(byte[] v, int i, int iValue)
		{
			v[i] = (byte)(iValue >> 24);
			v[i + 1] = (byte)(iValue >> 16);
			v[i + 2] = (byte)(iValue >> 8);
			v[i + 3] = (byte)iValue;
		}

		private static byte[] Slice(byte[] v, int iStart, int iLength)
		{
			byte[] vSlice = new byte[iLength];
			Array.Copy(v, iStart, vSlice, 0, iLength);
			return vSlice;
		}
	}
}

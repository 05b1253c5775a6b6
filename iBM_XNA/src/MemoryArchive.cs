/*
 * Byte-offset archive base, plus a reader that decodes values in sequence from a BinaryReader.
 * Each Serialize overload reads one value of its type and overwrites the ref argument. Callers
 * must therefore request fields in the same order and types in which they were written. Only the
 * raw byte-block read advances _offset; the typed reads rely on the stream's own position.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
	public class MemoryArchive : Archive
	{
		public int _offset;
		public byte[] _bytes;

		public MemoryArchive()
		{
			_offset = 0;
		}
		public override void Seek(int InPos)
		{
			_offset = InPos;
		}
		int Tell()
		{ 
			return _offset; 
		}
		int TotalSize()
		{
			return _bytes.Length;
		}
	}

	public class MemoryReader : MemoryArchive
	{
		BinaryReader _reader;
		int _num;
		void Seek(int InPos)
		{
			base.Seek(InPos);
		}

		public MemoryReader(BinaryReader reader)
		{
			_reader = reader;
			_num = 0;
			// Sets the inherited loading flag, which shared Serialize code checks before applying
			// the values it reads.
			ArIsLoading = true;
		}

		public override void  Serialize(ref byte value)
		{
			value = _reader.ReadByte();
		}
		public override void  Serialize(ref uint value)
		{
			value = _reader.ReadUInt32();
		}
		public override void  Serialize(ref int value)
		{
			value = _reader.ReadInt32();
		}
		public override void  Serialize(ref ushort value)
		{
			value = _reader.ReadUInt16();
		}
		public override void  Serialize(ref short value)
		{
			value = _reader.ReadInt16();
		}
		public override void Serialize(ref HalfSingle value)
		{
			// Half floats are stored as their raw 16-bit pattern.
			value.PackedValue = _reader.ReadUInt16();
		}
		public override void  Serialize(ref float value)
		{
			value = _reader.ReadSingle();
		}
		public override void  Serialize(ref string value)
		{
			// Strings are an int32 count followed by that many characters, decoded with the
			// reader's encoding.
			int count = _reader.ReadInt32();
			Char[] newStr = new char[count];
			newStr = _reader.ReadChars(count);
			value = new string(newStr);
		}
		public override void Serialize(ref Microsoft.Xna.Framework.Color value)
		{
			// Color is four bytes in r, g, b, a order; each read overwrites its 255 starting
			// value.
			byte r = 255;
			byte g = 255;
			byte b = 255;
			byte a = 255;
			Serialize(ref r);
			Serialize(ref g);
			Serialize(ref b);
			Serialize(ref a);
			value = new Color(r,g,b,a);
		}
		public override void Serialize(byte[] data, int count)
		{
			// A count of zero or less reads nothing and leaves the offset unchanged.
			if (count > 0)
			{
				_reader.Read(data, 0, count);
				_offset += count;
			}
			
		}
	}
}

// Stand-in for the maker's extension-method library, which is not to be had: only the members
// that this program calls, written from their callers.
using System;
using System.Data.SQLite;
using System.IO;

namespace DordeLin.Extensions
{
	static class ExtensionMethods
	{
		/// <summary>
		/// Reads a string written by StoreString: its length in characters, -1 for null, then
		/// the characters.
		/// </summary>
		public static string RestoreString(this BinaryReader reader)
		{
			int length = reader.ReadInt32();
			if (length < 0)
				return null;
			return new string(reader.ReadChars(length));
		}

		public static void StoreString(this BinaryWriter writer, string value)
		{
			if (value == null)
			{
				writer.Write(-1);
				return;
			}
			writer.Write(value.Length);
			writer.Write(value.ToCharArray());
		}

		/// <summary>
		/// Reads a Windows SYSTEMTIME: year, month, day of week, day, hour, minute, second and
		/// milliseconds as UInt16. The all-zero time reads back as DateTime.MinValue.
		/// </summary>
		public static DateTime ReadSystemTime(this BinaryReader reader)
		{
			ushort[] st = new ushort[8];
			for (int i = 0; i < st.Length; i++)
				st[i] = reader.ReadUInt16();
			if (st[0] == 0)
				return DateTime.MinValue;
			return new DateTime(st[0], st[1], st[3], st[4], st[5], st[6], st[7]);
		}

		public static void WriteSystemTime(this BinaryWriter writer, DateTime value)
		{
			writer.Write((ushort)value.Year);
			writer.Write((ushort)value.Month);
			writer.Write((ushort)value.DayOfWeek);
			writer.Write((ushort)value.Day);
			writer.Write((ushort)value.Hour);
			writer.Write((ushort)value.Minute);
			writer.Write((ushort)value.Second);
			writer.Write((ushort)value.Millisecond);
		}

		public static void WriteZeroSystemTime(this BinaryWriter writer)
		{
			for (int i = 0; i < 8; i++)
				writer.Write((ushort)0);
		}

		public static string GetStringEx(this SQLiteDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
		}

		public static int? GetInt32Ex(this SQLiteDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? (int?)null : reader.GetInt32(ordinal);
		}

		public static long? GetInt64Ex(this SQLiteDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? (long?)null : reader.GetInt64(ordinal);
		}

		public static DateTime? GetDateTimeEx(this SQLiteDataReader reader, int ordinal)
		{
			return reader.IsDBNull(ordinal) ? (DateTime?)null : reader.GetDateTime(ordinal);
		}

		public static byte[] GetBlob(this SQLiteDataReader reader, string column)
		{
			int ordinal = reader.GetOrdinal(column);
			return reader.IsDBNull(ordinal) ? null : (byte[])reader.GetValue(ordinal);
		}
	}
}

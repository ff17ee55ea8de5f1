/*
 * Reads and writes single fields of database objects through native ScDbMetalayer calls, and
 * creates and deletes those objects. Most accessors take an object's dbId and dbRef with a
 * crudHandle and make one native call that returns a uint status. That status goes to CheckError,
 * or to CheckNull for nullable reads, strings, binaries and references. Values travel over a few
 * native widths: signed integers as Int64; unsigned integers, char and DateTime ticks as ulong;
 * bool as 0 or 1; decimals as an Int64 made by delegates; floats, doubles, strings, binaries and
 * references through their own calls. The context and all helper delegates come from
 * StaticCrudDependencies.Current, which must be set before DbCrud is first used.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Starcounter.BluestarFFI
{
    /// <summary>
    /// Holds no instance state; the only shared state is the context and delegates taken from
    /// StaticCrudDependencies.Current.
    /// </summary>
    public static class DbCrud
    {
        /// <summary>
        /// Looked up from StaticCrudDependencies.Current on every access, so a replaced Current or
        /// context takes effect on the next call. The delegate fields near the end of the class are
        /// captured only once.
        /// </summary>
        private static MetalayerContext _context { get { return StaticCrudDependencies.Current.MetalayerContext; } }

        /// <summary>
        /// Uses the NoHandle native variant, so unlike every other call here it takes no
        /// crudHandle.
        /// </summary>
        public static void Delete(ulong dbId, ulong dbRef)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_DeleteObject_NoHandle(_context, dbId, dbRef);
            CheckError(metalayer_error);
        }

        /// <summary>
        /// The native call allocates the object and returns both its dbId and dbRef through the out
        /// parameters; the caller supplies only the crudHandle.
        /// </summary>
        public static void Create(out ulong dbId, out ulong dbRef, ulong crudHandle)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_CreateObject(_context, crudHandle, out dbId, out dbRef);
            CheckError(metalayer_error);
        }

        public static bool GetBool(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadBool(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // Any nonzero stored value reads as true, so a stored 2 gives true; only 0 gives
            // false.
            return embeddedValue != 0;
        }

        public static void SetBool(ulong dbId, ulong dbRef, ulong crudHandle, bool value)
        {
            // Booleans are stored as the integers 1 and 0 through the bool-specific native write.
            ulong embeddedValue = value ? 1UL : 0UL;
            uint metalayer_error = ScDbMetalayer.star_crud_WriteBool(_context, crudHandle, dbId, dbRef, embeddedValue);

            CheckError(metalayer_error);
        }

        /// <summary>
        /// Nullable getters pass the status only to CheckNull. When it returns true the result is
        /// null; otherwise the value read is converted exactly as the matching non-nullable getter
        /// converts it.
        /// </summary>
        public static Nullable<bool> GetNullableBool(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadBool(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return embeddedValue != 0;
        }

        /// <summary>
        /// Nullable setters write no value for null. They call SetDefault, which writes through
        /// star_crud_WriteDefault, and a non-null value is written exactly as the non-nullable
        /// setter writes it.
        /// </summary>
        public static void SetNullableBool(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<bool> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
            }
            else
            {
                ulong embeddedValue = value.Value ? 1UL : 0UL;
                uint metalayer_error = ScDbMetalayer.star_crud_WriteBool(_context, crudHandle, dbId, dbRef, embeddedValue);

                CheckError(metalayer_error);
            }
        }

        public static byte GetByte(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // In an unchecked context the cast keeps only the low 8 bits, so a stored 300 reads as
            // 44.
            return (byte)embeddedValue;
        }

        public static void SetByte(ulong dbId, ulong dbRef, ulong crudHandle, byte value)
        {
            // The byte widens to ulong, so 200 is stored as 200; unsigned types never go through
            // the signed Int64 path.
            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<byte> GetNullableByte(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (byte) embeddedValue;
        }

        public static void SetNullableByte(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<byte> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
            }
            else
            {
                uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value.Value);

                CheckError(metalayer_error);
            }
        }

        public static char GetChar(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // A char is stored as its UTF-16 code unit, so 'A' is stored as 65; the cast back
            // keeps the low 16 bits.
            return (char) embeddedValue;
        }

        public static void SetChar(ulong dbId, ulong dbRef, ulong crudHandle, char value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<char> GetNullableChar(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (char)embeddedValue;
        }

        public static void SetNullableChar(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<char> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
            }
            else
            {
                uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value.Value);

                CheckError(metalayer_error);
            }
        }

        public static DateTime GetDateTime(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // The stored ulong is treated as a tick count. A value above DateTime.MaxValue.Ticks,
            // including one that turns negative in the Int64 cast, makes the DateTime constructor
            // throw ArgumentOutOfRangeException.
            return DateTimeFromTicks(embeddedValue);
        }

        public static void SetDateTime(ulong dbId, ulong dbRef, ulong crudHandle, DateTime value)
        {
            // Values are normalised to UTC before storing. A Local 12:00 at UTC+2 is stored as the
            // ticks of 10:00 UTC, and a Utc value is stored unchanged. Reads always return kind
            // Utc, so the original kind is not kept.
            ulong embeddedValue = DateTimeToTicks(value);

            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, embeddedValue);

            CheckError(metalayer_error);
        }

        public static Nullable<DateTime> GetNullableDateTime(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return DateTimeFromTicks(embeddedValue);
        }

        public static void SetNullableDateTime(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<DateTime> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            ulong embeddedValue = DateTimeToTicks(value.Value);

            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, embeddedValue);

            CheckError(metalayer_error);
        }

        public static decimal GetDecimal(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedX6Value;

            uint metalayer_error = ScDbMetalayer.star_crud_ReadDecimal(_context, crudHandle, dbId, dbRef, out embeddedX6Value);
            CheckError(metalayer_error);

            // The native decimal travels as an Int64, and ConvertX6ToSystemDecimal from the
            // dependency object maps it back.
            return ConvertX6ToSystemDecimal(embeddedX6Value);
        }

        public static void SetDecimal(ulong dbId, ulong dbRef, ulong crudHandle, decimal value)
        {
            // ConvertSystemDecimalToX6 maps the value to Int64 before the write; whatever rounding
            // or range handling applies belongs to that delegate.
            Int64 embeddedX6Value = ConvertSystemDecimalToX6(value);

            uint metalayer_error = ScDbMetalayer.star_crud_WriteDecimal(_context, crudHandle, dbId, dbRef, embeddedX6Value);

            CheckError(metalayer_error);
        }

        public static Nullable<decimal> GetNullableDecimal(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadDecimal(_context, crudHandle, dbId, dbRef, out embeddedValue);


            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return ConvertX6ToSystemDecimal(embeddedValue);
        }

        /// <summary>
        /// Here the conversion to Int64 comes from the caller's convertDecimalToScDecimal argument
        /// rather than ConvertSystemDecimalToX6, so the caller picks the encoding. The delegate is
        /// not invoked for null.
        /// </summary>
        public static void SetNullableDecimal(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<decimal> value, Func<decimal, Int64> convertDecimalToScDecimal)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            Int64 embeddedValue = convertDecimalToScDecimal(value.Value);

            uint metalayer_error = ScDbMetalayer.star_crud_WriteDecimal(_context, crudHandle, dbId, dbRef, embeddedValue);

            CheckError(metalayer_error);
        }

        /// <summary>
        /// Doubles and floats have their own native read and write calls and pass through without
        /// conversion.
        /// </summary>
        public static double GetDouble(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            double embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadDouble(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            return embeddedValue;
        }

        public static void SetDouble(ulong dbId, ulong dbRef, ulong crudHandle, double value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteDouble(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }


        public static Nullable<double> GetNullableDouble(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            double embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadDouble(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return embeddedValue;
        }

        public static void SetNullableDouble(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<double> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteDouble(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static float GetFloat(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            float embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadFloat(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            return embeddedValue;
        }

        public static void SetFloat(ulong dbId, ulong dbRef, ulong crudHandle, float value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteFloat(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<float> GetNullableFloat(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            float embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadFloat(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return embeddedValue;
        }

        public static void SetNullableFloat(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<float> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteFloat(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static int GetInt(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // Signed types share the Int64 native path. The cast to int keeps the low 32 bits, so
            // a stored 4294967297 reads as 1.
            return (int)embeddedValue;
        }

        public static void SetInt(ulong dbId, ulong dbRef, ulong crudHandle, int value)
        {
            // The int widens to Int64 with sign extension, so -1 is stored as -1 and reads back as
            // -1 rather than as a large unsigned number.
            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<int> GetNullableInt(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (int)embeddedValue;
        }

        public static void SetNullableInt(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<int> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static Int64 GetLong(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            return embeddedValue;
        }

        public static void SetLong(ulong dbId, ulong dbRef, ulong crudHandle, Int64 value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<Int64> GetNullableLong(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return embeddedValue;
        }

        public static void SetNullableLong(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<Int64> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static sbyte GetSByte(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // The sbyte goes through the signed path, so -5 is stored and read as -5; a stored 200
            // reads as -56 after the 8-bit cast.
            return (sbyte)embeddedValue;
        }

        public static void SetSByte(ulong dbId, ulong dbRef, ulong crudHandle, sbyte value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<sbyte> GetNullableSByte(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (sbyte)embeddedValue;
        }

        public static void SetNullableSByte(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<sbyte> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static short GetShort(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // The cast keeps the low 16 bits, so a stored 40000 reads as -25536.
            return (short)embeddedValue;
        }

        public static void SetShort(ulong dbId, ulong dbRef, ulong crudHandle, short value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<short> GetNullableShort(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            Int64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadLong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (short)embeddedValue;
        }

        public static void SetNullableShort(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<short> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteLong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        /// <summary>
        /// Strings are checked with CheckNull like the nullable getters, so a null status gives
        /// null. Otherwise Marshal.PtrToStringUni reads the returned pointer as UTF-16 up to the
        /// first null character and builds a new managed string.
        /// </summary>
        public static string GetString(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            IntPtr intPtr;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadString(_context, crudHandle, dbId, dbRef, out intPtr);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return Marshal.PtrToStringUni(intPtr);
        }

        public static void SetString(ulong dbId, ulong dbRef, ulong crudHandle, string value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteString(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static uint GetUInt(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // The cast keeps the low 32 bits of the stored ulong.
            return (uint)embeddedValue;
        }

        public static void SetUInt(ulong dbId, ulong dbRef, ulong crudHandle, uint value)
        {
            // The uint widens to ulong without sign extension, so uint.MaxValue is stored as
            // 4294967295.
            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<uint> GetNullableUInt(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (uint)embeddedValue;
        }

        public static void SetNullableUInt(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<uint> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static UInt64 GetULong(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            UInt64 embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // ULong values pass through unchanged and use the full 64-bit range.
            return embeddedValue;
        }

        public static void SetULong(ulong dbId, ulong dbRef, ulong crudHandle, UInt64 value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<UInt64> GetNullableULong(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return embeddedValue;
        }

        public static void SetNullableULong(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<UInt64> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static ushort GetUShort(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            CheckError(metalayer_error);

            // The cast keeps the low 16 bits, so a stored 65537 reads as 1.
            return (ushort)embeddedValue;
        }

        public static void SetUShort(ulong dbId, ulong dbRef, ulong crudHandle, ushort value)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value);

            CheckError(metalayer_error);
        }

        public static Nullable<ushort> GetNullableUShort(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            ulong embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadULong(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            return (ushort)embeddedValue;
        }

        public static void SetNullableUShort(ulong dbId, ulong dbRef, ulong crudHandle, Nullable<ushort> value)
        {
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            uint metalayer_error = ScDbMetalayer.star_crud_WriteULong(_context, crudHandle, dbId, dbRef, value.Value);

            CheckError(metalayer_error);
        }

        public static byte[] GetBinary(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            StarValue starValue;
            // The native read fills starValue with a byte count and a data pointer.
            uint metalayer_error = ScDbMetalayer.star_crud_ReadBinary(_context, crudHandle, dbId, dbRef, out starValue);

            if (CheckNull(metalayer_error))
            {
                return null;
            }

            // The array length comes from starValue.size; for example, size 3 gives a three-byte
            // array filled from the first three bytes at data. Because the bytes are copied, the
            // result no longer needs the native memory after return, and size 0 gives an empty
            // array.
            byte[] binaryData = new byte[starValue.size];
            Marshal.Copy(starValue.data, binaryData, 0, binaryData.Length);

            return binaryData;
        }

        /// <summary>
        /// Returns the StarValue as received, pointer included, without copying the bytes. None
        /// stands for a null field, while Some may hold a size of 0.
        /// </summary>
        public static Maybe<StarValue> GetBinaryStarValue(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            StarValue starValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadBinary(_context, crudHandle, dbId, dbRef, out starValue);

            if (CheckNull(metalayer_error))
            {
                // Binary data and null are different!
                return Maybe<StarValue>.None();
            }

            return Maybe<StarValue>.Some(starValue);
        }

        /// <summary>
        /// A one-byte buffer used only as a pinning target when an empty binary is written, so the
        /// pinned pointer is not null.
        /// </summary>
        static readonly byte[] SingleElementArray = new byte[] { 0x00 };

        /// <summary>
        /// The size sent to the native side is valueLength, not value.Length; the span supplies
        /// only the start address.
        /// </summary>
        public static void SetBinary(ulong dbId, ulong dbRef, ulong crudHandle, ReadOnlySpan<byte> value, UInt64 valueLength, int bufferIndex = 0)
        {
            // Comparing a span with null compares it with a default span, so a span built from a
            // null array writes the default through SetDefault.
            if (value == null)
            {
                SetDefault(dbId, dbRef, crudHandle);
                return;
            }

            // An empty span's GetPinnableReference yields a null reference. Swapping in
            // SingleElementArray gives the fixed statement a real address, while size stays
            // valueLength, which is 0.
            if (valueLength == 0)
            {
                value = new ReadOnlySpan<byte>(SingleElementArray);
            }

            uint metalayer_error;

            unsafe
            {
                // The fixed statement pins the span's memory only for this block, so the native
                // write must run inside it; outside, the garbage collector may move the bytes that
                // data points to.
                fixed (byte* valueFixed = &value.GetPinnableReference())
                {
                    StarValue starValue = new StarValue() { size = valueLength, data = (IntPtr) valueFixed};

                    // The StarValue is passed by value, and its data pointer is valid only while
                    // the pin holds.
                    metalayer_error = ScDbMetalayer.star_crud_WriteBinary(_context, crudHandle, dbId, dbRef, starValue);
                }
            }


            CheckError(metalayer_error);
        }

        /// <summary>
        /// This field and the three below are read from StaticCrudDependencies.Current once, when
        /// DbCrud is initialised. Later changes to Current do not reach them, and a null Current at
        /// that moment makes the type's initialisation fail.
        /// </summary>
        private static Action<uint> CheckError = StaticCrudDependencies.Current.CheckMetalayerError;

        /// <summary>
        /// Decides from a status whether the field was null; the callers return null, None or a
        /// zero-id handle when it returns true.
        /// </summary>
        private static Func<uint, bool> CheckNull = StaticCrudDependencies.Current.CheckNull;

        /// <summary>
        /// This and the next field convert in opposite directions between System.Decimal and the
        /// Int64 form that the decimal native calls use.
        /// </summary>
        private static Func<decimal, Int64> ConvertSystemDecimalToX6 = StaticCrudDependencies.Current.ConvertSystemDecimalToX6;

        private static Func<Int64, decimal> ConvertX6ToSystemDecimal = StaticCrudDependencies.Current.ConvertX6ToSystemDecimal;

        /// <summary>
        /// Unlike Create, the caller chooses dbId, and only dbRef comes back from the native call.
        /// </summary>
        public static void CreateKernelWithId(ulong dbId, out ulong dbRef, ulong crudHandle)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_CreateObjectWithId(_context, crudHandle, dbId, out dbRef);

            CheckError(metalayer_error);
        }

        /// <summary>
        /// A null reference is reported by setting id to 0 in the returned handle; the other handle
        /// fields keep whatever the native call wrote.
        /// </summary>
        public static StarRecordHandle GetCrudRef(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            StarRecordHandle embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadRef(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                embeddedValue.id = 0UL;
            }

            return embeddedValue;
        }

        /// <summary>
        /// Also returns typeId from the native call, left as written even when the reference is
        /// null and id is set to 0.
        /// </summary>
        public static StarRecordHandle GetCrudRefAndType(ulong dbId, ulong dbRef, ulong crudHandle, out ulong typeId)
        {
            StarRecordHandle embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadRefAndType(_context, crudHandle, dbId, dbRef, out embeddedValue, out typeId);

            if (CheckNull(metalayer_error))
            {
                embeddedValue.id = 0UL;
            }

            return embeddedValue;
        }

        /// <summary>
        /// Makes the same native call, with the same null handling, as GetCrudRef.
        /// </summary>
        public static StarRecordHandle GetKernelRef(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            StarRecordHandle embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadRef(_context, crudHandle, dbId, dbRef, out embeddedValue);

            if (CheckNull(metalayer_error))
            {
                embeddedValue.id = 0UL;
            }

            return embeddedValue;
        }

        /// <summary>
        /// Makes the same native call, with the same null handling, as GetCrudRefAndType.
        /// </summary>
        public static StarRecordHandle GetKernelRefAndType(ulong dbId, ulong dbRef, ulong crudHandle, out ulong typeId)
        {
            StarRecordHandle embeddedValue;
            uint metalayer_error = ScDbMetalayer.star_crud_ReadRefAndType(_context, crudHandle, dbId, dbRef, out embeddedValue, out typeId);

            if (CheckNull(metalayer_error))
            {
                embeddedValue.id = 0UL;
            }

            return embeddedValue;
        }

        /// <summary>
        /// The target object is given by the valueId and valueRef pair, both passed straight to the
        /// native write.
        /// </summary>
        public static void SetKernelRef(ulong dbId, ulong dbRef, ulong crudHandle, ulong valueId, ulong valueRef)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteRef(_context, crudHandle, dbId, dbRef, valueId, valueRef);

            CheckError(metalayer_error);
        }

        /// <summary>
        /// Every nullable setter and SetBinary call this for null values; it is public, so callers
        /// can also reset a field directly.
        /// </summary>
        public static void SetDefault(ulong dbId, ulong dbRef, ulong crudHandle)
        {
            uint metalayer_error = ScDbMetalayer.star_crud_WriteDefault(_context, crudHandle, dbId, dbRef);

            CheckError(metalayer_error);
        }

        [Conditional("DEBUG")]
        private static void AssertValidCrudHandle(ulong crudHandle)
        {
        }

        private static DateTime DateTimeFromTicks(ulong ticks)
        {
            // The kind is always Utc, matching DateTimeToTicks, which converts to UTC before
            // taking the ticks.
            return new DateTime((Int64) ticks, DateTimeKind.Utc);
        }

        private static UInt64 DateTimeToTicks(DateTime dateTime)
        {
            // ToUniversalTime leaves Utc values unchanged and treats Unspecified ones as local, so
            // the stored ticks are always UTC-based.
            return (UInt64) dateTime.ToUniversalTime().Ticks;
        }
    }
}

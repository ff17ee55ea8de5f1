/*
 * Declares the P/Invoke surface of the native scdbmetalayer library: record CRUD, token and name
 * lookups, and schema changes such as creating, altering, renaming and dropping tables and
 * indexes. A record is addressed by an (object_id, object_ref) pair. Typed reads and writes go
 * through a handle obtained beforehand, such as the property handle from
 * star_crud_GetPropertyHandle or the create handle from star_crud_GetCreateHandle. Most entry
 * points take a MetalayerContext first and return a uint result code, and star_metalayer_errbuf
 * exposes error text for that context. Metadata creation and system-table preparation are
 * stepwise: they return a continuation handle and a commit_required flag, run_continuation
 * advances that handle, and free_continuation_handle releases it.
 */
using System;
using System.Runtime.InteropServices;

namespace Starcounter.BluestarFFI
{
	public static class ScDbMetalayer
	{
		/// <summary>
		/// Library name without extension or prefix; the runtime's native library probing adds the
		/// platform-specific parts when it resolves this name. Every declaration below binds to it.
		/// </summary>
		private const string metalayerDll = "scdbmetalayer";

		/// <summary>
		/// Typed as a byte, the same width as StarColumnDefinitionNames.primitive_type and
		/// StarColumnDefinitionLimited.type, so it can be stored in those fields without
		/// conversion.
		/// </summary>
		public const byte STAR_LOGICAL_TYPE_BOOL = 10;


		/// <summary>
		/// The marshaler passes a temporary null-terminated UTF-16 copy that lives only for the
		/// duration of the call, so native code must copy the text if it keeps it. A null string
		/// arrives as a null pointer.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteString", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteString (
				MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				[MarshalAs (UnmanagedType.LPWStr)] string value);

		/// <summary>
		/// Returns the string as a raw native pointer rather than as a managed string, so the
		/// caller has to decode it.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadString", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadString (
				MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out IntPtr /*UnicodeString */ value);

		/// <summary>
		/// The bool travels as a full UInt64 in both directions rather than as a marshaled bool, so
		/// the caller maps the integer to true or false itself.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadBool", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadBool (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out UInt64 value);

		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteBool", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteBool (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				UInt64 value);

		#region ulong_type
		
		/// <summary>
		/// Each read/write pair has the same shape: the handle selects the column, (object_id,
		/// object_ref) selects the record, and the value is the last argument, declared out for
		/// reads.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadULong", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadULong (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out UInt64 value);
		
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteULong", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteULong (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				UInt64 value);
		#endregion
			
		#region long_type

		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadLong", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadLong (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out Int64 value);

		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteLong", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteLong (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				Int64 value);
		#endregion

		#region decimal_type

		/// <summary>
		/// A decimal column crosses the boundary as a raw Int64, not as System.Decimal, so any
		/// conversion to a .NET decimal happens in the caller.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadDecimal", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadDecimal (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out Int64 value);

		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteDecimal", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteDecimal (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				Int64 value);
		#endregion

		#region float_type

		/// <summary>
		/// float and double are blittable, so the IEEE value passes through unchanged with no
		/// marshaling step.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadFloat", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadFloat (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out float value);
		
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteFloat", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteFloat (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				float value);
		#endregion
		
		#region double_type
		
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadDouble", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadDouble (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out double value);
		
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteDouble", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteDouble (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				double value);
		#endregion

		/// <summary>
		/// Resolves a class name to the create_handle that star_crud_CreateObject and
		/// star_crud_CreateObjectWithId take.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_GetCreateHandle", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetCreateHandle (MetalayerContext context, [MarshalAs(UnmanagedType.LPWStr)] string name, out UInt64 create_handle);

		[DllImport (metalayerDll, EntryPoint = "star_crud_GetDeleteHandle", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetDeleteHandle (MetalayerContext context, [MarshalAs(UnmanagedType.LPWStr)] string name, out UInt64 delete_handle);

		/// <summary>
		/// is_system has no MarshalAs attribute, so it crosses as a four-byte Win32 BOOL, unlike
		/// the one-byte I1 flags on the continuation calls.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_GetCreateHandleOrSystem", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetCreateHandleOrSystem (
			MetalayerContext context,
			[MarshalAs(UnmanagedType.LPWStr)] string name,
			bool is_system,
			out UInt64 create_handle
		);

		[DllImport (metalayerDll, EntryPoint = "star_crud_RefreshIssuedHandles", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_RefreshIssuedHandles (MetalayerContext context);

		/// <summary>
		/// Returns both halves of the new record's address; every later read, write or delete on
		/// that record needs both halves.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_CreateObject", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_CreateObject (MetalayerContext context, /* Param #0 */
				UInt64 create_handle, /* Param #1 */
				out UInt64 object_id, /* Param #2 */
				out UInt64 object_ref); /* Param #3 */

		/// <summary>
		/// In this variant the caller supplies object_id, and only object_ref comes back.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_CreateObjectWithId", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_CreateObjectWithId (MetalayerContext context, /* Param #0 */
		                                              UInt64 create_handle, /* Param #1 */
												      UInt64 object_id, /* Param #2 */
												      out UInt64 object_ref); /* Param #3 */

		/// <summary>
		/// Deletes by record address alone, without a delete handle.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_DeleteObject_NoHandle", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_DeleteObject_NoHandle (MetalayerContext context,
				UInt64 object_id,
				UInt64 object_ref);

		/// <summary>
		/// Turns a bare object_id into the full address by returning object_ref, together with the
		/// record's type id, for callers that hold only the id.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_Lookup", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_Lookup (MetalayerContext context, UInt64 object_id, out UInt64 object_ref, out UInt64 type_id);

		[DllImport (metalayerDll, EntryPoint = "star_crud_GetPropertyHandle", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetPropertyHandle (
				MetalayerContext context,
				[MarshalAs(UnmanagedType.LPWStr)] string class_name,
				[MarshalAs(UnmanagedType.LPWStr)] string property_name,
				out UInt64 property_handle);

		/// <summary>
		/// The returned StarValue describes native bytes by data and size; the caller copies them
		/// out, for example with Marshal.Copy.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadBinary", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadBinary (
				MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out StarValue value);

		/// <summary>
		/// StarValue is passed by value with a bare pointer, so the memory behind data must stay
		/// valid and must not move until the call returns.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteBinary", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteBinary (MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				StarValue value);

		/// <summary>
		/// The referenced record comes back as one StarRecordHandle, whereas star_crud_WriteRef
		/// takes the same two parts as separate value_id and value_ref arguments.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadRef", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadRef (
				MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out StarRecordHandle idref);

		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteRef", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteRef (
				MetalayerContext context,
				UInt64 property_write_handle,
				UInt64 object_id,
				UInt64 object_ref,
				UInt64 value_id,
				UInt64 value_ref);

		/// <summary>
		/// Unlike the typed writes, this takes no value argument, and the column is named only by
		/// handle.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_WriteDefault", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_WriteDefault (MetalayerContext context,
				UInt64 handle,
				UInt64 object_id,
				UInt64 object_ref);

		[DllImport (metalayerDll, EntryPoint = "star_crud_GetObjectTypeId", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetObjectTypeId (MetalayerContext context,
				UInt64 object_id,
				UInt64 object_ref,
				out UInt64 type_id);

		/// <summary>
		/// Returns in one call what star_crud_ReadRef returns, plus the type id of the referenced
		/// record.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadRefAndType", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadRefAndType (MetalayerContext context,
				UInt64 property_read_handle,
				UInt64 object_id,
				UInt64 object_ref,
				out StarRecordHandle idref,
				out UInt64 type_id);

		[DllImport (metalayerDll, EntryPoint = "star_crud_GetTypeId", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_GetTypeId (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string class_name,
				out UInt64 type_id);

		/// <summary>
		/// Maps a table address (oid, ref) to a setspec address; star_setspec_name_by_setspec_ref
		/// can then produce the name for that pair.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_setspec_ref_by_table_ref", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_setspec_ref_by_table_ref (MetalayerContext context,
				UInt64 table_oid,
				UInt64 table_ref,
				out UInt64 setspec_oid,
				out UInt64 setspec_ref);

		[DllImport (metalayerDll, EntryPoint = "star_assure_token", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_assure_token (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string label,
				out ulong token_id);

		[DllImport (metalayerDll, EntryPoint = "star_get_token", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_get_token (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string spelling,
				out ulong token_id);

		/// <summary>
		/// Declared StdCall with CharSet.Unicode, unlike the Cdecl token calls above. The
		/// convention must match the native export: on 32-bit x86 the two conventions differ, while
		/// on x64 they coincide.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_get_token_name", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_get_token_name (MetalayerContext context,
				ulong token_id,
				out IntPtr /* StarString */ label);

		/// <summary>
		/// Begins metadata creation and returns the first continuation handle. commit_required is
		/// marshaled as one byte (I1), so the native flag must also be one byte.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_create_metadata", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_create_metadata (MetalayerContext context, out IntPtr continuation, [MarshalAs(UnmanagedType.I1)] out bool commit_required);

		/// <summary>
		/// Takes the current continuation handle and returns the next one, together with a fresh
		/// commit_required flag.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "run_continuation", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint run_continuation (IntPtr /* ContinuationHandle */ current_continuation, out IntPtr next_continuation, [MarshalAs (UnmanagedType.I1)] out bool commit_required);

		/// <summary>
		/// The only release call declared for continuation handles; it is void, so it reports no
		/// result code.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "free_continuation_handle", CallingConvention = CallingConvention.Cdecl)]
		public static extern void free_continuation_handle (IntPtr /* ContinuationHandle */ continuation);

		[DllImport (metalayerDll, EntryPoint = "star_init_metalayer", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_init_metalayer (MetalayerContext context);

		[DllImport (metalayerDll, EntryPoint = "star_clrmetadata_clean", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_clrmetadata_clean (MetalayerContext context);

		/// <summary>
		/// Because StarColumnDefinitionNames holds strings, the [In, Out] array is not blittable.
		/// The marshaler therefore builds a native copy and copies fields back after the call. The
		/// returned layout_id can be passed to star_table_ref_by_layout_id.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_create_table_by_names", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_create_table_by_names (MetalayerContext context,
															  [MarshalAs (UnmanagedType.LPWStr)] string name,
															  [MarshalAs (UnmanagedType.LPWStr)] string base_table_name,
															  [In, Out] StarColumnDefinitionNames[] column_definitions,
															  out ushort layout_id);

		/// <summary>
		/// The pointer refers to narrow, null-terminated text (per the const char* note), so read
		/// it with an ANSI conversion such as Marshal.PtrToStringAnsi rather than a Unicode one.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_metalayer_errbuf", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr /* const char* */ star_metalayer_errbuf (MetalayerContext context);

		[DllImport (metalayerDll, EntryPoint = "star_update_reference_columns_types", CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_update_reference_columns_types (MetalayerContext context);

		/// <summary>
		/// As with star_get_token_name, the name comes back as a native StarString pointer that the
		/// caller must decode; star_get_table_name_by_token follows the same pattern.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_get_column_name_by_token", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_get_column_name_by_token (MetalayerContext context,
																 ulong token_id,
																 out IntPtr /* StarString */ label);

		[DllImport (metalayerDll, EntryPoint = "star_get_table_name_by_token", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_get_table_name_by_token (MetalayerContext context,
																 ulong token_id,
																 out IntPtr /* StarString */ label);

		/// <summary>
		/// Turns the ushort layout_id from star_create_table_by_names into the (table_oid,
		/// table_ref) address that calls such as star_setspec_ref_by_table_ref take.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_table_ref_by_layout_id", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_table_ref_by_layout_id (MetalayerContext context,
				                                               ushort layout_id,
				                                               out ulong table_oid,
				                                               out ulong table_ref);

		/// <summary>
		/// The columns array has no [Out] attribute, so changes native code makes to its elements
		/// are not copied back. is_unique is marshaled as a four-byte BOOL.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_create_index_by_names", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_create_index_by_names (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string index_name,
				[MarshalAs (UnmanagedType.LPWStr)] string table_name,
		        StarIndexedColumn[] columns,
		        [MarshalAs (UnmanagedType.Bool)] bool is_unique);

		/// <summary>
		/// CharSet.Unicode makes the unattributed string marshal as UTF-16, matching the explicit
		/// LPWStr parameters elsewhere.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_drop_table_cascade", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_drop_table_cascade (MetalayerContext context, string table_full_name);

		/// <summary>
		/// new_layout_handle is a ulong here, while star_create_table_by_names returns a ushort
		/// layout_id, so the two are not the same type.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_alter_table_add_columns", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		public static extern uint star_alter_table_add_columns (MetalayerContext context,
			                                                      string full_table_name,
			                                                      [In, Out] StarColumnDefinitionNames [] added_columns,
			                                                      out ulong new_layout_handle);

		/// <summary>
		/// With no CallingConvention set, the default Winapi convention applies, which is StdCall
		/// on Windows x86. Otherwise the call follows the same continuation pattern as
		/// star_create_metadata.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_prepare_system_tables")]
		public static extern uint star_prepare_system_tables (MetalayerContext context, out IntPtr continuation, [MarshalAs (UnmanagedType.I1)] out bool commit_required);

		[DllImport (metalayerDll, EntryPoint = "star_create_table")]
		public static extern uint star_create_table (MetalayerContext context,
				                                     [MarshalAs (UnmanagedType.LPWStr)] string name,
			                                         UInt64 base_table_oid,
			                                         UInt64 base_table_ref,
			                                         [In, Out] StarColumnDefinition column_definitions,
			                                         out UInt64 table_oid,
			                                         out UInt64 table_red);

		// ULONG_PTR star_get_metaschema_version();
		[DllImport (metalayerDll, EntryPoint = "star_get_metaschema_version")]
		public static extern UInt64 star_get_metaschema_version ();

		[DllImport (metalayerDll, EntryPoint = "star_create_table_high_check_types")]
		public static extern uint star_create_table_high_check_types (MetalayerContext context,
															  [MarshalAs (UnmanagedType.LPWStr)] string name,
															  [MarshalAs (UnmanagedType.LPWStr)] string base_table_name,
															  [In, Out] StarColumnDefinitionNames column_definitions,
															  out ushort layout_id);


		/// <summary>
		/// Addresses the table by (oid, ref), whereas star_create_index_ids addresses it by
		/// layout_id with the same sort_mask and attribute_flags arguments.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_create_index")]
		public static extern uint star_create_index (MetalayerContext context,
				                                     UInt64 table_oid,
				                                     UInt64 table_ref,
			                                         [MarshalAs (UnmanagedType.LPWStr)] string name,
			                                         UInt16 sort_mask, // Bit 1 indicates order, bit 0 the index ordinal
			                                         out short column_indexes ,
			                                         UInt32 attribute_flags
			);

		[DllImport (metalayerDll, EntryPoint = "star_create_index_ids")]
		public static extern uint star_create_index_ids (MetalayerContext context,
				                                         ushort layout_id,
			[MarshalAs (UnmanagedType.LPWStr)] string name,
			UInt16 sort_mask, // Bit 1 indicates order, bit 0 the index ordinal
			out short column_indexes,
			UInt32 attribute_flags
			);

		// uint32_t star_drop_index(MetalayerContext* context, ULONG_PTR index_oid, ULONG_PTR index_ref);
		[DllImport (metalayerDll, EntryPoint = "star_drop_index")]
		public static extern
			uint star_drop_index (MetalayerContext context,
				UInt64 index_oid,
				UInt64 index_ref);

		// uint32_t star_drop_index_by_name(MetalayerContext* context, const wchar_t* index_name);
		[DllImport (metalayerDll, EntryPoint = "star_drop_index_by_name")]
		public static extern
			uint star_drop_index_by_name (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string index_name);
		
		// uint32_t star_drop_index_by_table_and_name(MetalayerContext* context, const wchar_t* table_full_name, const wchar_t* index_name);
		[DllImport (metalayerDll, EntryPoint = "star_drop_index_by_table_and_name")]
		public static extern
			uint star_drop_index_by_table_and_name (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string table_full_name,
				[MarshalAs (UnmanagedType.LPWStr)] string index_name);

		// uint32_t star_alter_table_drop_column_by_names(MetalayerContext* context, const wchar_t* table_full_name, const wchar_t* column_name, ULONG_PTR* new_layout_handle);
		[DllImport (metalayerDll, EntryPoint = "star_alter_table_drop_column_by_names")]
		public static extern uint star_alter_table_drop_column_by_names (MetalayerContext context,
			[MarshalAs (UnmanagedType.LPWStr)] string table_full_name,
			[MarshalAs (UnmanagedType.LPWStr)] string  column_name,
			out ulong new_layout_handle);

		/// <summary>
		/// Unlike the add-column and drop-column calls, this rename returns no new layout handle.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_alter_table_rename_column")]
		public static extern uint star_alter_table_rename_column (MetalayerContext context,
			 [MarshalAs (UnmanagedType.LPWStr)] string table_full_name,
			 [MarshalAs (UnmanagedType.LPWStr)] string column_name,
			 [MarshalAs (UnmanagedType.LPWStr)] string column_new_name);



		// uint32_t star_setspec_name_by_setspec_ref(MetalayerContext* context, ULONG_PTR setspec_oid, ULONG_PTR setspec_ref, StarString** name);
		[DllImport (metalayerDll, EntryPoint = "star_setspec_name_by_setspec_ref")]
		public static extern uint star_setspec_name_by_setspec_ref (
		    MetalayerContext context,
		    UInt64 setspec_oid,
		    UInt64 setspec_ref,
		    out IntPtr /* StarString* */ name);

		// uint32_t star_table_ref_by_incomplete_reverse_uid(MetalayerContext* context, const char* incomplete_reverse_uid, ULONG_PTR* table_oid, ULONG_PTR* table_ref);
		[DllImport (metalayerDll, EntryPoint = "star_table_ref_by_incomplete_reverse_uid")]
		public static extern uint star_table_ref_by_incomplete_reverse_uid (MetalayerContext context,
				[MarshalAs (UnmanagedType.LPStr)] string incomplete_reverse_uid,
				out ulong table_oid,
				out ulong table_ref);

		// uint32_t star_setspec_name_by_table_incomplete_reverse_uid(MetalayerContext* context, const char* incomplete_reverse_uid, StarString** name);
		[DllImport (metalayerDll, EntryPoint = "star_setspec_name_by_table_incomplete_reverse_uid")]
		public static extern uint star_setspec_name_by_table_incomplete_reverse_uid (
				MetalayerContext context,
				[MarshalAs (UnmanagedType.LPStr)] string incomplete_reverse_uid,
				out IntPtr /* StarString* */ name);


		// uint32_t star_drop_table_by_name(MetalayerContext* context, const wchar_t* full_table_name, bool cascade_inheritance, bool ignore_references);
		[DllImport (metalayerDll, EntryPoint = "star_drop_table_by_name")]
		public static extern uint star_drop_table_by_name (
			    MetalayerContext context,
			    [MarshalAs (UnmanagedType.LPWStr)] string full_table_name,
			    bool cascade_inheritance,
			    bool ignore_references);

		// uint32_t star_drop_tables_by_names(MetalayerContext* context, const StarString** full_table_names, bool cascade_inheritance, bool ignore_references);
		[DllImport (metalayerDll, EntryPoint = "star_drop_tables_by_names")]
		public static extern uint star_drop_tables_by_names (
					MetalayerContext context,
					IntPtr /* const StarString** */ full_table_names,
					bool cascade_inheritance,
					bool ignore_references);


		// uint32_t star_rename_table(MetalayerContext* context, const wchar_t* full_table_name, const wchar_t* new_table_name);
		[DllImport (metalayerDll, EntryPoint = "star_rename_table")]
		public static extern uint star_rename_table (
			   MetalayerContext context,
				[MarshalAs (UnmanagedType.LPWStr)] string full_table_name,
				[MarshalAs (UnmanagedType.LPWStr)] string new_table_name);

		/// <summary>
		/// Returns only the id half of the referenced record, without the ref that
		/// star_crud_ReadRef also provides.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_crud_ReadRefId", CallingConvention = CallingConvention.Cdecl)]
		public static extern uint star_crud_ReadRefId (
			                                            MetalayerContext context,
			                                            UInt64 property_read_handle,
			                                            UInt64 object_id,
			                                            UInt64 object_ref,
			                                            out UInt64 value_id);

		/// <summary>
		/// Takes no MetalayerContext. The record is addressed by (record_id, record_ref), the
		/// column by a numeric column_index instead of a property handle, and the bool travels as a
		/// UInt64.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_meta_get_bool", CallingConvention = CallingConvention.Cdecl)]
		public static extern
		UInt32 star_meta_get_bool (UInt64 handle,
								   UInt64 record_id,
								   UInt64 record_ref,
								   UInt32 column_index,
								   out UInt64 value);

		/// <summary>
		/// Write counterpart of star_meta_get_bool with the same addressing; value is a UInt64, so
		/// the caller chooses which integer to pass for true.
		/// </summary>
		[DllImport (metalayerDll, EntryPoint = "star_meta_put_bool", CallingConvention = CallingConvention.Cdecl)]
		public static extern
		UInt32 star_meta_put_bool (UInt64 handle,
								   UInt64 record_id,
								   UInt64 record_ref,
								   UInt32 column_index,
								   UInt64 value);
	}
}

// Stand-in for the native metalayer (scdbmetalayer): the ScDbMetalayer entry points, over the
// state of the sccoredb stand-in that this library links to.
#include "core.h"

#include <cstring>

using namespace star;

struct MetalayerContext { uint64_t handle; };
struct StarValue { uint64_t size; const uint8_t* data; };
struct StarRecordHandle { uint64_t id; uint64_t opt; };
struct StarColumnDefinitionNames {
    uint8_t primitive_type;
    const char16_t* type_name;
    uint8_t is_nullable;
    const char16_t* name;
};
struct StarIndexedColumn {
    const char16_t* column_name;
    uint8_t ascending;
};

#define LOCK std::lock_guard<std::recursive_mutex> lock(engine().mutex)

static ustr num(uint64_t x) { return u(std::to_string(x).c_str()); }

// Finds the value that a property handle names on a record, as the context's transaction sees
// it. System columns are computed: index 0 the record itself, 1 its set specifier, 2 its type.
struct Slot {
    uint32_t error = OK;
    Transaction* t = nullptr;
    const Record* record = nullptr;
    const Column* column = nullptr;
    int index = -1;
};

static Slot find_slot(MetalayerContext ctx, uint64_t handle, uint64_t oid) {
    Slot s;
    s.t = context_transaction(ctx.handle, s.error);
    if (!s.t) return s;
    s.record = read_record(s.t, oid);
    if (!s.record) { s.error = fail(E_NOT_FOUND, u("No record has object id ") + num(oid)); return s; }
    uint16_t th = (uint16_t)(handle >> 32);
    uint32_t ci = (uint32_t)handle;
    auto ht = engine().tables.find(th);
    Table* rt = table_by_handle(s.record->layout);
    if (ht == engine().tables.end() || ci >= ht->second.cols.size() || !rt || !is_derived_from(rt->handle, th)) {
        s.error = fail(E_SCHEMA, u("Property handle ") + num(handle) + u(" does not apply to object ") + num(oid));
        return s;
    }
    s.index = rt->handle == th ? (int)ci : column_index(*rt, ht->second.cols[ci].name);
    if (s.index < 0 || rt->cols[s.index].dropped) {
        s.error = fail(E_SCHEMA, u("Column ") + ht->second.cols[ci].name + u(" was dropped"));
        return s;
    }
    s.column = &rt->cols[s.index];
    return s;
}

static Value system_value(const Slot& s, uint64_t oid) {
    Value v;
    v.set = true;
    if (s.index == 0) v.bits = oid;
    else if (s.index == 1) v.s = setspec_of(s.record->layout);
    else v.bits = s.record->layout;
    return v;
}

// Reads the raw value; 4272 when it is null.
static uint32_t read_value(MetalayerContext ctx, uint64_t handle, uint64_t oid, Value& out) {
    LOCK;
    Slot s = find_slot(ctx, handle, oid);
    if (s.error) return s.error;
    if (s.index < 3) { out = system_value(s, oid); return OK; }
    out = s.index < (int)s.record->vals.size() ? s.record->vals[s.index] : Value();
    if (out.set) return OK;
    if (s.column->nullable || s.column->type == T_STRING || s.column->type == T_BINARY || s.column->type == T_REF) return E_NULL;
    out = Value();
    return OK;
}

template <class F>
static uint32_t write_value(MetalayerContext ctx, uint64_t handle, uint64_t oid, F set) {
    LOCK;
    Slot s = find_slot(ctx, handle, oid);
    if (s.error) return s.error;
    if (s.index < 3) return fail(E_SCHEMA, u("System column ") + s.column->name + u(" can't be written"));
    Record* r = write_record(s.t, oid);
    if (r->vals.size() < table_by_handle(r->layout)->cols.size()) r->vals.resize(table_by_handle(r->layout)->cols.size());
    Value& v = r->vals[s.index];
    v = Value();
    set(v);
    return OK;
}

template <class T>
static uint32_t read_bits(MetalayerContext ctx, uint64_t handle, uint64_t oid, T* value) {
    Value v;
    uint32_t r = read_value(ctx, handle, oid, v);
    if (r == OK) std::memcpy(value, &v.bits, sizeof(T));
    return r;
}

template <class T>
static uint32_t write_bits(MetalayerContext ctx, uint64_t handle, uint64_t oid, T value) {
    return write_value(ctx, handle, oid, [&](Value& v) { v.set = true; std::memcpy(&v.bits, &value, sizeof(T)); });
}

STAR_EXPORT uint32_t star_crud_ReadLong(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, int64_t* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteLong(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, int64_t v) { return write_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_ReadULong(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteULong(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t v) { return write_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_ReadBool(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteBool(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t v) { return write_bits(c, h, id, (uint64_t)(v != 0)); }
STAR_EXPORT uint32_t star_crud_ReadDecimal(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, int64_t* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteDecimal(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, int64_t v) { return write_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_ReadFloat(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, float* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteFloat(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, float v) { return write_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_ReadDouble(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, double* v) { return read_bits(c, h, id, v); }
STAR_EXPORT uint32_t star_crud_WriteDouble(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, double v) { return write_bits(c, h, id, v); }

STAR_EXPORT uint32_t star_crud_ReadString(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, const char16_t** value) {
    Value v;
    uint32_t r = read_value(c, h, id, v);
    if (r == OK) *value = scratch_cstr(v.s);
    return r;
}

STAR_EXPORT uint32_t star_crud_WriteString(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, const char16_t* value) {
    return write_value(c, h, id, [&](Value& v) { v.set = value != nullptr; v.s = from_ptr(value); });
}

STAR_EXPORT uint32_t star_crud_ReadBinary(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, StarValue* value) {
    static thread_local std::vector<uint8_t> buffer;
    Value v;
    uint32_t r = read_value(c, h, id, v);
    if (r != OK) return r;
    buffer = v.b;
    buffer.push_back(0);
    *value = {v.b.size(), buffer.data()};
    return OK;
}

STAR_EXPORT uint32_t star_crud_WriteBinary(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, StarValue value) {
    return write_value(c, h, id, [&](Value& v) { v.set = true; v.b.assign(value.data, value.data + value.size); });
}

STAR_EXPORT uint32_t star_crud_ReadRefAndType(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, StarRecordHandle* ref, uint64_t* type) {
    Value v;
    uint32_t r = read_value(c, h, id, v);
    *ref = {};
    *type = 0;
    if (r != OK) return r;
    LOCK;
    uint32_t error;
    const Record* target = read_record(context_transaction(c.handle, error), v.bits);
    *ref = {v.bits, 0};
    *type = target ? target->layout : 0;
    return OK;
}

STAR_EXPORT uint32_t star_crud_ReadRef(MetalayerContext c, uint64_t h, uint64_t id, uint64_t r, StarRecordHandle* ref) {
    uint64_t type;
    return star_crud_ReadRefAndType(c, h, id, r, ref, &type);
}

STAR_EXPORT uint32_t star_crud_ReadRefId(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t* value) {
    Value v;
    uint32_t r = read_value(c, h, id, v);
    if (r == OK) *value = v.bits;
    return r;
}

STAR_EXPORT uint32_t star_crud_WriteRef(MetalayerContext c, uint64_t h, uint64_t id, uint64_t, uint64_t value_id, uint64_t) {
    return write_value(c, h, id, [&](Value& v) { v.set = value_id != 0; v.bits = value_id; });
}

STAR_EXPORT uint32_t star_crud_WriteDefault(MetalayerContext c, uint64_t h, uint64_t id, uint64_t) {
    return write_value(c, h, id, [](Value&) {});
}

// ---- objects ------------------------------------------------------------------------------

static uint32_t table_not_found(const ustr& name) { return fail(E_SCHEMA, u("Table ") + name + u(" not found")); }

static uint32_t table_handle(const char16_t* name, uint64_t* handle) {
    Table* t = table_by_name(from_ptr(name));
    if (!t) return table_not_found(from_ptr(name));
    *handle = t->handle;
    return OK;
}

STAR_EXPORT uint32_t star_crud_GetCreateHandle(MetalayerContext, const char16_t* name, uint64_t* handle) { LOCK; return table_handle(name, handle); }
STAR_EXPORT uint32_t star_crud_GetDeleteHandle(MetalayerContext, const char16_t* name, uint64_t* handle) { LOCK; return table_handle(name, handle); }
STAR_EXPORT uint32_t star_crud_RefreshIssuedHandles(MetalayerContext) { return OK; }

STAR_EXPORT uint32_t star_crud_CreateObjectWithId(MetalayerContext c, uint64_t create_handle, uint64_t oid, uint64_t* ref) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(c.handle, error);
    if (!t) return error;
    error = create_record(t, (uint16_t)create_handle, oid);
    if (error == OK) *ref = (uint16_t)create_handle;
    return error;
}

STAR_EXPORT uint32_t star_crud_CreateObject(MetalayerContext c, uint64_t create_handle, uint64_t* oid, uint64_t* ref) {
    LOCK;
    *oid = engine().next_oid;
    return star_crud_CreateObjectWithId(c, create_handle, *oid, ref);
}

STAR_EXPORT uint32_t star_crud_DeleteObject_NoHandle(MetalayerContext c, uint64_t oid, uint64_t) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(c.handle, error);
    return t ? delete_record(t, oid) : error;
}

STAR_EXPORT uint32_t star_crud_Lookup(MetalayerContext c, uint64_t oid, uint64_t* ref, uint64_t* type) {
    LOCK;
    uint32_t error;
    const Record* r = find_record(c.handle, oid, error);
    if (!r) return error;
    *ref = *type = r->layout;
    return OK;
}

STAR_EXPORT uint32_t star_crud_GetObjectTypeId(MetalayerContext c, uint64_t oid, uint64_t, uint64_t* type) {
    uint64_t ref;
    return star_crud_Lookup(c, oid, &ref, type);
}

// An unknown name gives type id 0, which the callers report.
STAR_EXPORT uint32_t star_crud_GetTypeId(MetalayerContext, const char16_t* name, uint64_t* type) {
    LOCK;
    Table* t = table_by_name(from_ptr(name));
    *type = t ? t->handle : 0;
    return OK;
}

STAR_EXPORT uint32_t star_crud_GetPropertyHandle(MetalayerContext, const char16_t* table, const char16_t* column, uint64_t* handle) {
    LOCK;
    Table* t = table_by_name(from_ptr(table));
    if (!t) return table_not_found(from_ptr(table));
    int i = column_index(*t, from_ptr(column));
    if (i < 0) return fail(E_SCHEMA, u("Column ") + from_ptr(column) + u(" not found in ") + t->name);
    *handle = property_handle(t->handle, (uint32_t)i);
    return OK;
}

STAR_EXPORT const char16_t* star_metalayer_errbuf(MetalayerContext) { return errbuf_cstr(); }

// ---- schema -------------------------------------------------------------------------------

STAR_EXPORT uint32_t star_create_metadata(MetalayerContext, void** continuation, uint8_t* commit_required) {
    LOCK;
    create_metadata_tables();
    *continuation = nullptr;
    *commit_required = 1;
    return OK;
}

STAR_EXPORT uint32_t run_continuation(void*, void** next, uint8_t* commit_required) {
    *next = nullptr;
    *commit_required = 0;
    return OK;
}

STAR_EXPORT void free_continuation_handle(void*) {}
STAR_EXPORT uint32_t star_init_metalayer(MetalayerContext) { return OK; }
STAR_EXPORT uint64_t star_get_metaschema_version() { return 1; }

static uint32_t read_columns(const StarColumnDefinitionNames* defs, std::vector<Column>& cols) {
    for (; defs && defs->name; ++defs) {
        Column c;
        c.name = defs->name;
        c.type = defs->primitive_type;
        c.nullable = defs->is_nullable != 0;
        if (c.type == T_REF) c.ref_table = from_ptr(defs->type_name);
        if (c.type < T_STRING || c.type > T_BOOL || c.type == 9)
            return fail(E_BAD_TYPE, u("Column ") + c.name + u(" has no supported type"));
        cols.push_back(c);
    }
    return OK;
}

STAR_EXPORT uint32_t star_create_table_by_names(MetalayerContext, const char16_t* name, const char16_t* base, const StarColumnDefinitionNames* defs, uint16_t* layout) {
    LOCK;
    std::vector<Column> cols;
    uint32_t r = read_columns(defs, cols);
    return r ? r : create_table(from_ptr(name), from_ptr(base), cols, *layout);
}

STAR_EXPORT uint32_t star_update_reference_columns_types(MetalayerContext) {
    LOCK;
    schema_changed();
    return OK;
}

STAR_EXPORT uint32_t star_create_index_by_names(MetalayerContext, const char16_t* index_name, const char16_t* table_name,
                                                const StarIndexedColumn* columns, int32_t unique) {
    LOCK;
    Table* t = table_by_name(from_ptr(table_name));
    if (!t) return table_not_found(from_ptr(table_name));
    for (auto& ix : engine().indexes)
        if (ix.name == from_ptr(index_name) && ix.table == t->handle)
            return fail(E_INDEX_EXISTS, u("Index ") + ix.name + u(" already exists on ") + t->name);
    Index ix;
    ix.name = from_ptr(index_name);
    ix.table = t->handle;
    ix.unique = unique != 0;
    for (; columns && columns->column_name; ++columns) {
        if (column_index(*t, columns->column_name) < 0)
            return fail(E_SCHEMA, u("Column ") + columns->column_name + u(" not found in ") + t->name);
        ix.cols.push_back({columns->column_name, columns->ascending != 0});
    }
    if (ix.cols.empty()) return fail(E_SCHEMA, u("Index ") + ix.name + u(" has no columns"));
    ix.handle = engine().next_index_handle++;
    engine().indexes.push_back(ix);
    schema_changed(true);
    return OK;
}

static uint32_t drop_table(const ustr& name, bool cascade) {
    auto& e = engine();
    Table* t = table_by_name(name);
    if (!t) return table_not_found(name);
    for (auto& [h, other] : e.tables) {
        if (other.dropped || other.base != t->handle) continue;
        if (!cascade) return fail(E_SCHEMA, u("Table ") + name + u(" has derived table ") + other.name);
        uint32_t r = drop_table(other.name, true);
        if (r) return r;
    }
    t->dropped = true;
    std::erase_if(e.indexes, [&](const Index& ix) { return ix.table == t->handle; });
    schema_changed(true);
    return OK;
}

STAR_EXPORT uint32_t star_drop_table_by_name(MetalayerContext, const char16_t* name, int32_t cascade, int32_t) {
    LOCK;
    return drop_table(from_ptr(name), cascade != 0);
}

STAR_EXPORT uint32_t star_drop_table_cascade(MetalayerContext, const char16_t* name) {
    LOCK;
    return drop_table(from_ptr(name), true);
}

static uint32_t drop_index(const char16_t* table, const char16_t* name) {
    auto& e = engine();
    Table* t = table ? table_by_name(from_ptr(table)) : nullptr;
    if (table && !t) return table_not_found(from_ptr(table));
    size_t before = e.indexes.size();
    std::erase_if(e.indexes, [&](const Index& ix) { return ix.name == from_ptr(name) && (!t || ix.table == t->handle); });
    if (before == e.indexes.size()) return fail(E_INDEX_NOT_FOUND, u("Index ") + from_ptr(name) + u(" not found"));
    schema_changed(true);
    return OK;
}

STAR_EXPORT uint32_t star_drop_index_by_table_and_name(MetalayerContext, const char16_t* table, const char16_t* name) { LOCK; return drop_index(table, name); }
STAR_EXPORT uint32_t star_drop_index_by_name(MetalayerContext, const char16_t* name) { LOCK; return drop_index(nullptr, name); }

STAR_EXPORT uint32_t star_alter_table_add_columns(MetalayerContext, const char16_t* table, const StarColumnDefinitionNames* defs, uint64_t* new_layout) {
    LOCK;
    Table* t = table_by_name(from_ptr(table));
    if (!t) return table_not_found(from_ptr(table));
    std::vector<Column> cols;
    uint32_t r = read_columns(defs, cols);
    if (r) return r;
    for (auto& c : cols) {
        if (column_index(*t, c.name) >= 0) return fail(E_SCHEMA, u("Column ") + c.name + u(" already exists in ") + t->name);
        c.owner = t->handle;
        c.token = token_of(c.name);
        for (auto& [h, other] : engine().tables)
            if (!other.dropped && is_derived_from(h, t->handle)) other.cols.push_back(c);
    }
    *new_layout = t->handle;
    schema_changed();
    return OK;
}

STAR_EXPORT uint32_t star_alter_table_drop_column_by_names(MetalayerContext, const char16_t* table, const char16_t* column, uint64_t* new_layout) {
    LOCK;
    Table* t = table_by_name(from_ptr(table));
    if (!t) return table_not_found(from_ptr(table));
    int i = column_index(*t, from_ptr(column));
    if (i < 3 || t->cols[i].owner != t->handle)
        return fail(E_SCHEMA, u("Table ") + t->name + u(" declares no column ") + from_ptr(column));
    for (auto& [h, other] : engine().tables) {
        if (other.dropped || !is_derived_from(h, t->handle)) continue;
        other.cols[column_index(other, from_ptr(column))].dropped = true;
        std::erase_if(engine().indexes, [&](const Index& ix) {
            if (ix.table != h) return false;
            for (auto& c : ix.cols) if (c.first == from_ptr(column)) return true;
            return false;
        });
    }
    *new_layout = t->handle;
    schema_changed(true);
    return OK;
}

STAR_EXPORT uint32_t star_rename_table(MetalayerContext, const char16_t* table, const char16_t* new_name) {
    LOCK;
    Table* t = table_by_name(from_ptr(table));
    if (!t) return table_not_found(from_ptr(table));
    if (table_by_name(from_ptr(new_name))) return fail(E_SCHEMA, u("Table ") + from_ptr(new_name) + u(" already exists"));
    for (auto& [h, other] : engine().tables)
        for (auto& c : other.cols)
            if (c.ref_table == t->name) c.ref_table = from_ptr(new_name);
    t->name = from_ptr(new_name);
    t->token = token_of(t->name);
    schema_changed();
    return OK;
}

// ---- tokens and metadata rows -------------------------------------------------------------

STAR_EXPORT uint32_t star_assure_token(MetalayerContext, const char16_t* label, uint64_t* token) {
    LOCK;
    *token = token_of(from_ptr(label));
    return OK;
}

// An unknown spelling gives token 0.
STAR_EXPORT uint32_t star_get_token(MetalayerContext, const char16_t* spelling, uint64_t* token) {
    LOCK;
    *token = find_token(from_ptr(spelling));
    return OK;
}

STAR_EXPORT uint32_t star_get_token_name(MetalayerContext, uint64_t token, void** label) {
    LOCK;
    auto it = engine().tokens.find(token);
    if (it == engine().tokens.end()) return fail(E_SCHEMA, u("No token ") + num(token));
    *label = scratch_starstring(it->second);
    return OK;
}

STAR_EXPORT uint32_t star_get_column_name_by_token(MetalayerContext c, uint64_t token, void** label) { return star_get_token_name(c, token, label); }
STAR_EXPORT uint32_t star_get_table_name_by_token(MetalayerContext c, uint64_t token, void** label) { return star_get_token_name(c, token, label); }

// The metadata row of a table (RawView) or of its set specifier, by the column that points to it.
static uint32_t find_meta_row(const char* table, const char* column, uint64_t value, uint64_t* oid, uint64_t* ref) {
    Table* t = table_by_name(u(table));
    int i = t ? column_index(*t, u(column)) : -1;
    for (auto& [id, r] : engine().records)
        if (t && r.layout == t->handle && i < (int)r.vals.size() && r.vals[i].bits == value) {
            *oid = id;
            *ref = r.layout;
            return OK;
        }
    return fail(E_NOT_FOUND, u("No ") + u(table) + u(" row for ") + num(value));
}

STAR_EXPORT uint32_t star_table_ref_by_layout_id(MetalayerContext, uint16_t layout, uint64_t* oid, uint64_t* ref) {
    LOCK;
    return find_meta_row("Starcounter.Metadata.RawView", "LayoutHandle", layout, oid, ref);
}

STAR_EXPORT uint32_t star_setspec_ref_by_table_ref(MetalayerContext, uint64_t table_oid, uint64_t, uint64_t* oid, uint64_t* ref) {
    LOCK;
    return find_meta_row("Starcounter.Internal.Metadata.SetSpecifier", "Type", table_oid, oid, ref);
}

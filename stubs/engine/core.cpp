// Stand-in for the native database engine (sccoredb): contexts, transactions, records, layouts,
// the metadata rows and the data file. See core.h.
#include "core.h"

#include <algorithm>
#include <cstdio>
#include <cstring>
#include <deque>

namespace star {

Engine& engine() {
    static Engine e;
    return e;
}

static thread_local ustr errbuf;
static thread_local std::deque<std::vector<char16_t>> scratch;

uint32_t fail(uint32_t code, const ustr& text) {
    errbuf = text;
    return code;
}

const char16_t* errbuf_cstr() { return errbuf.c_str(); }

ustr u(const char* s) {
    ustr r;
    for (; s && *s; ++s) r.push_back((char16_t)(unsigned char)*s);
    return r;
}

ustr from_ptr(const char16_t* s) { return s ? ustr(s) : ustr(); }

std::string narrow(const ustr& s) {
    std::string r;
    for (char16_t c : s) {
        if (c < 0x80) r.push_back((char)c);
        else if (c < 0x800) { r.push_back((char)(0xC0 | (c >> 6))); r.push_back((char)(0x80 | (c & 0x3F))); }
        else { r.push_back((char)(0xE0 | (c >> 12))); r.push_back((char)(0x80 | ((c >> 6) & 0x3F))); r.push_back((char)(0x80 | (c & 0x3F))); }
    }
    return r;
}

static std::vector<char16_t>& next_scratch() {
    if (scratch.size() > 64) scratch.pop_front();
    scratch.emplace_back();
    return scratch.back();
}

const char16_t* scratch_cstr(const ustr& s) {
    auto& v = next_scratch();
    v.assign(s.begin(), s.end());
    v.push_back(0);
    return v.data();
}

void* scratch_starstring(const ustr& s) {
    auto& v = next_scratch();
    v.assign(2, 0);
    int32_t n = (int32_t)s.size();
    std::memcpy(v.data(), &n, 4);
    v.insert(v.end(), s.begin(), s.end());
    v.push_back(0);
    return v.data();
}

// ---- tables -------------------------------------------------------------------------------

Table* table_by_name(const ustr& name) {
    for (auto& [h, t] : engine().tables)
        if (!t.dropped && t.name == name) return &t;
    return nullptr;
}

Table* table_by_handle(uint16_t handle) {
    auto it = engine().tables.find(handle);
    return it == engine().tables.end() || it->second.dropped ? nullptr : &it->second;
}

bool is_derived_from(uint16_t layout, uint16_t base) {
    auto& tables = engine().tables;
    while (layout != 0) {
        if (layout == base) return true;
        auto it = tables.find(layout);
        if (it == tables.end()) return false;
        layout = it->second.base;
    }
    return false;
}

int column_index(const Table& t, const ustr& name) {
    for (size_t i = 0; i < t.cols.size(); i++)
        if (!t.cols[i].dropped && t.cols[i].name == name) return (int)i;
    return -1;
}

ustr setspec_of(uint16_t layout) {
    ustr r;
    for (Table* t = table_by_handle(layout); t; t = t->base ? table_by_handle(t->base) : nullptr)
        r = u(std::to_string(t->handle).c_str()) + (r.empty() ? u("") : u(".") + r);
    return r;
}

uint64_t find_token(const ustr& name) {
    for (auto& [id, n] : engine().tokens)
        if (n == name) return id;
    return 0;
}

uint64_t token_of(const ustr& name) {
    uint64_t t = find_token(name);
    if (t) return t;
    t = engine().tokens.size() + 1;
    engine().tokens[t] = name;
    return t;
}

static const ustr MOTHER = u("Starcounter.Internal.Metadata.MotherOfAllLayouts");

uint32_t create_table(const ustr& name, const ustr& base_name, const std::vector<Column>& own, uint16_t& handle) {
    auto& e = engine();
    if (Table* existing = table_by_name(name)) {
        handle = existing->handle;
        return OK;
    }
    Table* base = nullptr;
    ustr bn = base_name.empty() && name != MOTHER ? MOTHER : base_name;
    if (!bn.empty() && !(base = table_by_name(bn)))
        return fail(E_SCHEMA, u("Base table ") + bn + u(" not found"));
    Table t;
    t.handle = (uint16_t)(e.tables.empty() ? 1 : e.tables.rbegin()->first + 1);
    t.name = name;
    t.token = token_of(name);
    if (base) {
        t.base = base->handle;
        for (auto& c : base->cols)
            if (!c.dropped) t.cols.push_back(c);
    }
    for (auto c : own) {
        if (column_index(t, c.name) >= 0)
            return fail(E_SCHEMA, u("Column ") + c.name + u(" defined twice in ") + name);
        c.owner = t.handle;
        c.token = token_of(c.name);
        t.cols.push_back(c);
    }
    t.meta = name.rfind(u("Starcounter."), 0) == 0 && name.find(u(".Metadata.")) != ustr::npos;
    handle = t.handle;
    e.tables[t.handle] = std::move(t);
    schema_changed();
    return OK;
}

// ---- metadata -----------------------------------------------------------------------------

struct MetaDef { const char* name; const char* base; const char* cols; };

// The [Database] classes of Starcounter.Database.Metadata: "Name:type" with s string, l long, u ulong, b bool,
// r<Table> reference.
static const MetaDef meta_defs[] = {
    {"Starcounter.Internal.Metadata.MotherOfAllLayouts", "", "__id:rStarcounter.Internal.Metadata.MotherOfAllLayouts;__setspecifier:s;__type_id:u"},
    {"Starcounter.Internal.Metadata.MetaData", "MotherOfAllLayouts", ""},
    {"Starcounter.Internal.Metadata.Configuration", "Starcounter.Internal.Metadata.MetaData", "ParameterName:s;Value:l"},
    {"Starcounter.Metadata.DataType", "", "Name:s"},
    {"Starcounter.Metadata.DbPrimitiveType", "Starcounter.Metadata.DataType", "PrimitiveType:u"},
    {"Starcounter.Metadata.MapPrimitiveType", "Starcounter.Metadata.DataType", "DbPrimitiveType:rStarcounter.Metadata.DbPrimitiveType;WriteLoss:b;ReadLoss:b"},
    {"Starcounter.Metadata.ClrPrimitiveType", "Starcounter.Metadata.MapPrimitiveType", "DbTypeCode:u"},
    {"Starcounter.Metadata.Table", "Starcounter.Metadata.DataType", "Inherits:rStarcounter.Metadata.Table;Updatable:b;FullName:s;UniqueIdentifierReversed:s;UniqueIdentifier:s"},
    {"Starcounter.Metadata.RawView", "Starcounter.Metadata.Table", "LayoutHandle:u"},
    {"Starcounter.Metadata.VMView", "Starcounter.Metadata.Table", "Mapper:rStarcounter.Metadata.RawView"},
    {"Starcounter.Metadata.ClrClass", "Starcounter.Metadata.VMView", "AssemblyName:s;AppDomainName:s;FullClassName:s"},
    {"Starcounter.Metadata.Member", "", "Table:rStarcounter.Metadata.Table;Name:s;DataType:rStarcounter.Metadata.DataType;Inherited:b"},
    {"Starcounter.Metadata.Column", "Starcounter.Metadata.Member", "Nullable:b;AlwaysUnique:b"},
    {"Starcounter.Internal.Metadata.RawColumn", "Starcounter.Metadata.Column", "ColumnIndex:l"},
    {"Starcounter.Internal.Metadata.ReferenceRawColumn", "Starcounter.Internal.Metadata.RawColumn", "DataTypeName:s"},
    {"Starcounter.Metadata.Property", "Starcounter.Metadata.Member", "Get:b;Set:b"},
    {"Starcounter.Metadata.CodeProperty", "Starcounter.Metadata.Property", "Polymorphic:u"},
    {"Starcounter.Metadata.MappedProperty", "Starcounter.Metadata.Property", "Column:rStarcounter.Internal.Metadata.RawColumn"},
    {"Starcounter.Metadata.Index", "", "Name:s;Table:rStarcounter.Metadata.RawView;Unique:u;IndexHandle:u"},
    {"Starcounter.Metadata.IndexedColumn", "", "Index:rStarcounter.Metadata.Index;Column:rStarcounter.Metadata.Column;Position:u;Ascending:b"},
    {"Starcounter.Internal.Metadata.SetSpecifier", "", "TypeId:s;Type:rStarcounter.Metadata.RawView;NumberOfChildren:u"},
    {"Starcounter.Internal.Metadata.Token", "", "NameToken:u;InvariantName:s"},
    {"Starcounter.Internal.Metadata.TypeIdsMeta", "Starcounter.Internal.Metadata.MetaData", "TypeIdsMeta_Id:u;TypeIdsMeta_Type:rStarcounter.Metadata.RawView"},
    {"Starcounter.Internal.Metadata.UserSchemaGeneration", "", "Generation:u"},
    {"Starcounter.Internal.Metadata.Vacuum", "", "TypeId:s;ExpectedLayout:u;RequestKind:u"},
};

void create_metadata_tables() {
    for (auto& d : meta_defs) {
        std::vector<Column> cols;
        std::string spec = d.cols;
        size_t p = 0;
        while (p < spec.size()) {
            size_t end = spec.find(';', p);
            if (end == std::string::npos) end = spec.size();
            std::string item = spec.substr(p, end - p);
            size_t colon = item.find(':');
            Column c;
            c.name = u(item.substr(0, colon).c_str());
            char k = item[colon + 1];
            c.type = k == 's' ? T_STRING : k == 'l' ? T_LONG : k == 'u' ? T_ULONG : k == 'b' ? T_BOOL : T_REF;
            c.nullable = k == 's' || k == 'r';
            if (k == 'r') c.ref_table = u(item.substr(colon + 2).c_str());
            if (c.name == u("__id")) c.nullable = false;
            cols.push_back(c);
            p = end + 1;
        }
        std::string base = d.base;
        if (base == "MotherOfAllLayouts") base = "";
        uint16_t h;
        create_table(u(d.name), u(base.c_str()), cols, h);
    }
}

static ustr short_name(const ustr& full) {
    size_t dot = full.rfind(u'.');
    return dot == ustr::npos ? full : full.substr(dot + 1);
}

// Metadata rows are not versioned and not saved: they are rebuilt from the tables.
static uint64_t add_meta_row(const char* table, std::initializer_list<std::pair<const char*, Value>> values) {
    auto& e = engine();
    Table* t = table_by_name(u(table));
    if (!t) return 0;
    uint64_t oid = e.next_oid++;
    Record r;
    r.layout = t->handle;
    r.vals.resize(t->cols.size());
    for (auto& [name, v] : values) {
        int i = column_index(*t, u(name));
        if (i >= 0) r.vals[i] = v;
    }
    e.records[oid] = std::move(r);
    return oid;
}

static Value vs(const ustr& s) { Value v; v.set = true; v.s = s; return v; }
static Value vu(uint64_t x) { Value v; v.set = true; v.bits = x; return v; }
static Value vr(uint64_t oid) { Value v; v.set = oid != 0; v.bits = oid; return v; }

static void rebuild_metadata_rows() {
    auto& e = engine();
    if (!table_by_name(u("Starcounter.Metadata.RawView"))) return;
    for (auto it = e.records.begin(); it != e.records.end();) {
        auto t = e.tables.find(it->second.layout);
        if (t != e.tables.end() && t->second.meta) it = e.records.erase(it);
        else ++it;
    }
    std::map<uint8_t, uint64_t> primitives;
    const std::pair<const char*, uint8_t> names[] = {{"string", T_STRING}, {"binary", T_BINARY}, {"long", T_LONG}, {"ulong", T_ULONG},
                                                     {"decimal", T_DECIMAL}, {"float", T_FLOAT}, {"double", T_DOUBLE}, {"bool", T_BOOL}};
    for (auto& [n, code] : names)
        primitives[code] = add_meta_row("Starcounter.Metadata.DbPrimitiveType", {{"Name", vs(u(n))}, {"PrimitiveType", vu(code)}});
    std::map<uint16_t, uint64_t> views;
    for (auto& [h, t] : e.tables) {
        if (t.dropped) continue;
        ustr reversed, part, full = t.name;
        for (size_t i = 0; i <= full.size(); i++) {
            if (i == full.size() || full[i] == u'.') { reversed = reversed.empty() ? part : part + u(".") + reversed; part.clear(); }
            else part.push_back(full[i]);
        }
        views[h] = add_meta_row("Starcounter.Metadata.RawView", {{"Name", vs(short_name(t.name))}, {"FullName", vs(t.name)},
            {"Updatable", vu(1)}, {"LayoutHandle", vu(h)}, {"UniqueIdentifier", vs(t.name)}, {"UniqueIdentifierReversed", vs(reversed)}});
    }
    std::map<std::pair<uint16_t, ustr>, uint64_t> columns;
    for (auto& [h, t] : e.tables) {
        if (t.dropped) continue;
        if (t.base) e.records[views[h]].vals[column_index(*table_by_name(u("Starcounter.Metadata.RawView")), u("Inherits"))] = vr(views[t.base]);
        size_t children = 0;
        for (auto& [h2, t2] : e.tables) children += !t2.dropped && t2.base == h;
        add_meta_row("Starcounter.Internal.Metadata.TypeIdsMeta", {{"TypeIdsMeta_Id", vu(h)}, {"TypeIdsMeta_Type", vr(views[h])}});
        add_meta_row("Starcounter.Internal.Metadata.SetSpecifier", {{"TypeId", vs(setspec_of(h))}, {"Type", vr(views[h])}, {"NumberOfChildren", vu(children)}});
        for (size_t i = 0; i < t.cols.size(); i++) {
            auto& c = t.cols[i];
            if (c.dropped) continue;
            bool ref = c.type == T_REF;
            Table* target = ref ? table_by_name(c.ref_table) : nullptr;
            uint64_t type = ref ? (target ? views[target->handle] : 0) : primitives[c.type];
            columns[{h, c.name}] = add_meta_row(ref ? "Starcounter.Internal.Metadata.ReferenceRawColumn" : "Starcounter.Internal.Metadata.RawColumn",
                {{"Table", vr(views[h])}, {"Name", vs(c.name)}, {"DataType", vr(type)}, {"Inherited", vu(c.owner != h)},
                 {"Nullable", vu(c.nullable)}, {"AlwaysUnique", vu(0)}, {"ColumnIndex", vu(i)}, {"DataTypeName", vs(c.ref_table)}});
        }
    }
    for (auto& [id, name] : e.tokens)
        add_meta_row("Starcounter.Internal.Metadata.Token", {{"NameToken", vu(id)}, {"InvariantName", vs(name)}});
    for (auto& ix : e.indexes) {
        if (!table_by_handle(ix.table)) continue;
        uint64_t row = add_meta_row("Starcounter.Metadata.Index", {{"Name", vs(ix.name)}, {"Table", vr(views[ix.table])},
            {"Unique", vu(ix.unique)}, {"IndexHandle", vu(ix.handle)}});
        for (size_t i = 0; i < ix.cols.size(); i++)
            add_meta_row("Starcounter.Metadata.IndexedColumn", {{"Index", vr(row)}, {"Column", vr(columns[{ix.table, ix.cols[i].first}])},
                {"Position", vu(i)}, {"Ascending", vu(ix.cols[i].second)}});
    }
}

void schema_changed(bool indexes_changed) {
    auto& e = engine();
    for (auto& [h, t] : e.tables) {
        t.limited.clear();
        for (auto& c : t.cols)
            if (!c.dropped) t.limited.push_back({c.type, (uint8_t)c.nullable, c.token});
    }
    e.schema_dirty = true;
    e.generation++;
    rebuild_metadata_rows();
    if (indexes_changed && e.on_index_updated) e.on_index_updated(0, e.generation);
}

// ---- storage ------------------------------------------------------------------------------

static const char MAGIC[8] = {'S', 'C', 'D', 'A', 'T', 'A', '0', '1'};

struct Writer {
    FILE* f;
    void n(uint64_t x) { fwrite(&x, 8, 1, f); }
    void s(const ustr& x) { n(x.size()); fwrite(x.data(), 2, x.size(), f); }
};

struct Reader {
    FILE* f;
    bool ok = true;
    uint64_t n() { uint64_t x = 0; ok = ok && fread(&x, 8, 1, f) == 1; return x; }
    ustr s() { ustr x(n(), 0); if (ok && !x.empty()) ok = fread(&x[0], 2, x.size(), f) == x.size(); return x; }
};

void save() {
    auto& e = engine();
    e.schema_dirty = false;
    if (e.data_path.empty()) return;
    std::string tmp = e.data_path + ".tmp";
    FILE* f = fopen(tmp.c_str(), "wb");
    if (!f) return;
    Writer w{f};
    fwrite(MAGIC, 1, 8, f);
    w.n(e.next_oid);
    w.n(e.next_index_handle);
    w.n(e.tables.size());
    for (auto& [h, t] : e.tables) {
        w.n(h); w.s(t.name); w.n(t.base); w.n(t.dropped); w.n(t.cols.size());
        for (auto& c : t.cols) { w.s(c.name); w.n(c.type); w.n(c.nullable); w.s(c.ref_table); w.n(c.owner); w.n(c.dropped); }
    }
    w.n(e.indexes.size());
    for (auto& ix : e.indexes) {
        w.s(ix.name); w.n(ix.table); w.n(ix.unique); w.n(ix.handle); w.n(ix.cols.size());
        for (auto& c : ix.cols) { w.s(c.first); w.n(c.second); }
    }
    size_t count = 0;
    for (auto& [oid, r] : e.records) count += !e.tables[r.layout].meta;
    w.n(count);
    for (auto& [oid, r] : e.records) {
        if (e.tables[r.layout].meta) continue;
        w.n(oid); w.n(r.layout); w.n(r.vals.size());
        for (auto& v : r.vals) {
            w.n(v.set); w.n(v.bits); w.s(v.s);
            w.n(v.b.size()); fwrite(v.b.data(), 1, v.b.size(), f);
        }
    }
    fclose(f);
    std::rename(tmp.c_str(), e.data_path.c_str());
}

static bool load(const std::string& path) {
    auto& e = engine();
    FILE* f = fopen(path.c_str(), "rb");
    if (!f) return true;
    char magic[8];
    size_t got = fread(magic, 1, 8, f);
    if (got == 0) { fclose(f); return true; }
    Reader r{f};
    r.ok = got == 8 && std::memcmp(magic, MAGIC, 8) == 0;
    e.next_oid = r.n();
    e.next_index_handle = r.n();
    for (uint64_t n = r.n(); r.ok && n > 0; n--) {
        Table t;
        t.handle = (uint16_t)r.n(); t.name = r.s(); t.base = (uint16_t)r.n(); t.dropped = r.n();
        for (uint64_t k = r.n(); r.ok && k > 0; k--) {
            Column c;
            c.name = r.s(); c.type = (uint8_t)r.n(); c.nullable = r.n(); c.ref_table = r.s(); c.owner = (uint16_t)r.n(); c.dropped = r.n();
            c.token = token_of(c.name);
            t.cols.push_back(c);
        }
        t.token = token_of(t.name);
        t.meta = t.name.rfind(u("Starcounter."), 0) == 0 && t.name.find(u(".Metadata.")) != ustr::npos;
        e.tables[t.handle] = std::move(t);
    }
    for (uint64_t n = r.n(); r.ok && n > 0; n--) {
        Index ix;
        ix.name = r.s(); ix.table = (uint16_t)r.n(); ix.unique = r.n(); ix.handle = r.n();
        for (uint64_t k = r.n(); r.ok && k > 0; k--) { ustr c = r.s(); ix.cols.push_back({c, r.n() != 0}); }
        e.indexes.push_back(ix);
    }
    for (uint64_t n = r.n(); r.ok && n > 0; n--) {
        uint64_t oid = r.n();
        Record rec;
        rec.layout = (uint16_t)r.n();
        for (uint64_t k = r.n(); r.ok && k > 0; k--) {
            Value v;
            v.set = r.n(); v.bits = r.n(); v.s = r.s();
            v.b.resize(r.n());
            if (!v.b.empty()) r.ok = r.ok && fread(v.b.data(), 1, v.b.size(), f) == v.b.size();
            rec.vals.push_back(std::move(v));
        }
        e.records[oid] = std::move(rec);
    }
    fclose(f);
    return r.ok;
}

// ---- transactions and records -------------------------------------------------------------

Transaction* context_transaction(uint64_t context, uint32_t& error) {
    auto& e = engine();
    auto c = e.contexts.find(context);
    if (c == e.contexts.end() || c->second == 0) { error = fail(E_NO_TRANSACTION, u("No transaction is set on the context")); return nullptr; }
    auto t = e.transactions.find(c->second);
    if (t == e.transactions.end()) { error = fail(E_NO_TRANSACTION, u("The transaction was freed")); return nullptr; }
    error = OK;
    return t->second.get();
}

const Record* read_record(Transaction* t, uint64_t oid) {
    if (t) {
        auto w = t->writes.find(oid);
        if (w != t->writes.end()) return w->second ? &*w->second : nullptr;
    }
    auto it = engine().records.find(oid);
    if (it == engine().records.end() || !table_by_handle(it->second.layout)) return nullptr;
    return &it->second;
}

const Record* find_record(uint64_t context, uint64_t oid, uint32_t& error) {
    const Record* r = read_record(context_transaction(context, error), oid);
    error = r ? OK : fail(E_NOT_FOUND, u("No record has object id ") + u(std::to_string(oid).c_str()));
    return r;
}

static void mark(Transaction* t, uint64_t oid, int kind) {
    auto s = t->state.find(oid);
    if (s == t->state.end()) {
        t->state[oid] = kind;
        t->order.push_back(oid);
    } else if (kind == CHANGE_DELETE) {
        if (s->second == CHANGE_INSERT) {
            t->state.erase(s);
            t->order.erase(std::find(t->order.begin(), t->order.end(), oid));
        } else s->second = CHANGE_DELETE;
    }
}

Record* write_record(Transaction* t, uint64_t oid) {
    auto w = t->writes.find(oid);
    if (w != t->writes.end()) return w->second ? &*w->second : nullptr;
    const Record* r = read_record(nullptr, oid);
    if (!r) return nullptr;
    auto& slot = t->writes[oid];
    slot = *r;
    mark(t, oid, CHANGE_UPDATE);
    return &*slot;
}

uint32_t create_record(Transaction* t, uint16_t layout, uint64_t oid) {
    Table* tab = table_by_handle(layout);
    if (!tab) return fail(E_NOT_A_TYPE, u("No table has layout ") + u(std::to_string(layout).c_str()));
    if (read_record(t, oid)) return fail(E_UNSPECIFIED, u("Object id ") + u(std::to_string(oid).c_str()) + u(" is in use"));
    auto& e = engine();
    if (oid >= e.next_oid) e.next_oid = oid + 1;
    Record r;
    r.layout = layout;
    r.vals.resize(tab->cols.size());
    t->writes[oid] = std::move(r);
    t->state.erase(oid);
    t->order.erase(std::remove(t->order.begin(), t->order.end(), oid), t->order.end());
    mark(t, oid, CHANGE_INSERT);
    return OK;
}

uint32_t delete_record(Transaction* t, uint64_t oid) {
    const Record* r = read_record(t, oid);
    if (!r) return fail(E_NOT_FOUND, u("No record has object id ") + u(std::to_string(oid).c_str()));
    t->deleted_layouts[oid] = r->layout;
    t->writes[oid] = std::nullopt;
    mark(t, oid, CHANGE_DELETE);
    return OK;
}

static uint32_t commit(Transaction* t) {
    auto& e = engine();
    for (auto& [oid, rec] : t->writes) {
        auto v = e.versions.find(oid);
        if (v != e.versions.end() && v->second > t->start_version)
            return fail(E_CONFLICT, u("Object ") + u(std::to_string(oid).c_str()) + u(" was changed by another transaction"));
    }
    e.commit_version++;
    for (auto& [oid, rec] : t->writes) {
        if (rec) e.records[oid] = *rec;
        else e.records.erase(oid);
        e.versions[oid] = e.commit_version;
    }
    if (!t->writes.empty() || e.schema_dirty) save();
    t->writes.clear();
    t->state.clear();
    t->order.clear();
    return OK;
}

struct UpdateIterator {
    std::vector<std::pair<uint64_t, uint16_t>> items;
    size_t pos = 0;
};
static std::map<uint64_t, UpdateIterator> iterators;
static uint64_t next_iterator = 1;

}  // namespace star

using namespace star;

struct StarRecordHandle { uint64_t id; uint64_t opt; };
struct StarIteratorRecord { StarRecordHandle handle; uint16_t layout_handle; };
struct StarSystemCallbacks { void (*on_index_updated)(uint64_t, uint64_t); };
struct StarLayoutInfo {
    uint64_t token;
    uint16_t layout_handle;
    uint16_t inherited_layout_handle;
    uint32_t column_count;
    const LimitedColumn* column_definitions;
};

#define LOCK std::lock_guard<std::recursive_mutex> lock(engine().mutex)

STAR_EXPORT const char16_t* star_errbuf_text() { return errbuf.c_str(); }

STAR_EXPORT uint32_t star_get_context(uint32_t scheduler, uint64_t* context) {
    LOCK;
    *context = (uint64_t)scheduler + 1;
    engine().contexts.emplace(*context, 0);
    return OK;
}

STAR_EXPORT uint32_t star_create_transaction(uint32_t flags, uint64_t* handle) {
    LOCK;
    auto& e = engine();
    auto t = std::make_unique<Transaction>();
    t->flags = flags;
    t->start_version = e.commit_version;
    *handle = e.next_transaction++;
    e.transactions[*handle] = std::move(t);
    return OK;
}

STAR_EXPORT uint32_t star_clone_transaction(uint64_t from, uint64_t* handle) {
    LOCK;
    auto& e = engine();
    auto it = e.transactions.find(from);
    if (it == e.transactions.end()) return fail(E_NO_TRANSACTION, u("No such transaction"));
    *handle = e.next_transaction++;
    e.transactions[*handle] = std::make_unique<Transaction>(*it->second);
    return OK;
}

STAR_EXPORT uint32_t star_transaction_is_dirty(uint64_t handle, int32_t* dirty) {
    LOCK;
    auto it = engine().transactions.find(handle);
    if (it == engine().transactions.end()) return fail(E_NO_TRANSACTION, u("No such transaction"));
    *dirty = !it->second->writes.empty() || engine().schema_dirty;
    return OK;
}

STAR_EXPORT uint32_t star_transaction_free(uint64_t handle) {
    LOCK;
    auto& e = engine();
    e.transactions.erase(handle);
    for (auto& [c, t] : e.contexts)
        if (t == handle) t = 0;
    return OK;
}

STAR_EXPORT uint32_t star_context_set_transaction(uint64_t context, uint64_t handle) {
    LOCK;
    engine().contexts[context] = handle;
    return OK;
}

// Commits at once; the result is final, so no commit callback follows.
STAR_EXPORT uint32_t star_context_commit_async(uint64_t context, uint32_t, int32_t, uint64_t) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(context, error);
    return t ? commit(t) : error;
}

STAR_EXPORT uint32_t star_context_lookup(uint64_t context, uint64_t oid, uint64_t* ref) {
    LOCK;
    uint32_t error;
    const Record* r = find_record(context, oid, error);
    if (!r) return error;
    *ref = r->layout;
    return OK;
}

STAR_EXPORT uint32_t star_context_get_setspec(uint64_t context, uint64_t oid, uint64_t, void** setspec) {
    LOCK;
    uint32_t error;
    const Record* r = find_record(context, oid, error);
    if (!r) return error;
    *setspec = scratch_starstring(setspec_of(r->layout));
    return OK;
}

STAR_EXPORT uint32_t star_context_create_update_iterator(uint64_t context, uint64_t* handle) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(context, error);
    if (!t) return error;
    UpdateIterator it;
    for (uint64_t oid : t->order) {
        const Record* r = read_record(t, oid);
        it.items.push_back({oid, r ? r->layout : t->deleted_layouts[oid]});
    }
    *handle = next_iterator++;
    iterators[*handle] = std::move(it);
    return OK;
}

STAR_EXPORT uint32_t star_iterator_next(uint64_t handle, StarIteratorRecord* record) {
    LOCK;
    auto it = iterators.find(handle);
    if (it == iterators.end()) return fail(E_UNSPECIFIED, u("No such iterator"));
    *record = {};
    if (it->second.pos < it->second.items.size()) {
        auto [oid, layout] = it->second.items[it->second.pos++];
        record->handle.id = oid;
        record->layout_handle = layout;
    }
    return OK;
}

STAR_EXPORT uint32_t star_iterator_free(uint64_t handle) {
    LOCK;
    iterators.erase(handle);
    return OK;
}

STAR_EXPORT int32_t star_context_get_trans_state(uint64_t context, uint64_t oid, uint64_t) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(context, error);
    if (!t) return -(int32_t)error;
    auto s = t->state.find(oid);
    return s == t->state.end() ? 0 : s->second;
}

STAR_EXPORT uint32_t star_set_system_callbacks(const StarSystemCallbacks* callbacks) {
    LOCK;
    engine().on_index_updated = callbacks->on_index_updated;
    return OK;
}

static void fill_layout_info(const Table& t, StarLayoutInfo* info) {
    info->token = t.token;
    info->layout_handle = t.handle;
    info->inherited_layout_handle = t.base;
    info->column_count = (uint32_t)t.limited.size();
    info->column_definitions = t.limited.data();
}

STAR_EXPORT uint32_t stari_context_get_layout_info(uint64_t, uint16_t layout, StarLayoutInfo* info) {
    LOCK;
    Table* t = table_by_handle(layout);
    if (!t) return fail(E_NOT_A_TYPE, u("No table has layout ") + u(std::to_string(layout).c_str()));
    fill_layout_info(*t, info);
    return OK;
}

STAR_EXPORT uint32_t stari_context_get_layout_infos_by_token(uint64_t, uint64_t token, uint32_t* count, StarLayoutInfo* info) {
    LOCK;
    uint32_t room = *count, found = 0;
    for (auto& [h, t] : engine().tables) {
        if (t.dropped || t.token != token) continue;
        if (found < room) fill_layout_info(t, info + found);
        found++;
    }
    *count = found;
    return OK;
}

// ---- stand-in entry points for the managed Bluestar stand-in and the query processor --------

// Loads the data file of the database this process connects to; every commit rewrites it.
STAR_EXPORT uint32_t star_connect_store(const char16_t* data_file) {
    LOCK;
    auto& e = engine();
    std::string path = narrow(from_ptr(data_file));
    e.tables.clear(); e.indexes.clear(); e.records.clear(); e.versions.clear(); e.tokens.clear();
    e.next_oid = 1;
    e.data_path = path;
    if (!load(path)) return fail(E_UNSPECIFIED, u("The data file ") + data_file + u(" can't be read"));
    schema_changed();
    e.schema_dirty = false;
    return OK;
}

// Later commits stay in memory only.
STAR_EXPORT uint32_t star_disconnect_store() {
    LOCK;
    engine().data_path.clear();
    return OK;
}

// Purges dropped tables and columns, with their data, and rewrites the data file.
STAR_EXPORT uint32_t star_clean_store() {
    LOCK;
    auto& e = engine();
    for (auto it = e.records.begin(); it != e.records.end();) {
        auto t = e.tables.find(it->second.layout);
        if (t == e.tables.end() || t->second.dropped) { it = e.records.erase(it); continue; }
        auto& cols = t->second.cols;
        auto& vals = it->second.vals;
        for (size_t i = cols.size(); i-- > 0;)
            if (cols[i].dropped && i < vals.size()) vals.erase(vals.begin() + i);
        ++it;
    }
    for (auto it = e.tables.begin(); it != e.tables.end();) {
        if (it->second.dropped) { it = e.tables.erase(it); continue; }
        auto& cols = it->second.cols;
        cols.erase(std::remove_if(cols.begin(), cols.end(), [](const Column& c) { return c.dropped; }), cols.end());
        ++it;
    }
    schema_changed();
    save();
    return OK;
}

// The records of a layout, and by choice those of its derived layouts, as the context's
// transaction sees them, in object id order. The array is the engine's until a later call.
STAR_EXPORT uint32_t star_scan_layout(uint64_t context, uint16_t layout, int32_t include_derived, StarRecordHandle** records, uint32_t* count) {
    LOCK;
    uint32_t error;
    Transaction* t = context_transaction(context, error);
    if (!t) return error;
    static thread_local std::vector<StarRecordHandle> result;
    result.clear();
    auto take = [&](uint64_t oid, const Record& r) {
        if (r.layout == layout || (include_derived && is_derived_from(r.layout, layout)))
            if (table_by_handle(r.layout)) result.push_back({oid, r.layout});
    };
    auto w = t->writes.begin();
    for (auto& [oid, r] : engine().records) {
        for (; w != t->writes.end() && w->first < oid; ++w)
            if (w->second) take(w->first, *w->second);
        if (w != t->writes.end() && w->first == oid) {
            if (w->second) take(oid, *w->second);
            ++w;
        } else take(oid, r);
    }
    for (; w != t->writes.end(); ++w)
        if (w->second) take(w->first, *w->second);
    *records = result.data();
    *count = (uint32_t)result.size();
    return OK;
}

// Stand-in for the native database engine (sccoredb): the state that both native libraries
// share. It keeps tables, records and transactions in memory, loads them from the data file of
// the connected database and writes them back on each commit. It is not the real engine: memory
// is not shared between processes, and there is no log shipping.
#pragma once
#include <cstdint>
#include <map>
#include <memory>
#include <mutex>
#include <optional>
#include <string>
#include <vector>

#ifdef _WIN32
#define STAR_EXPORT extern "C" __declspec(dllexport)
#else
#define STAR_EXPORT extern "C" __attribute__((visibility("default")))
#endif

namespace star {

typedef std::u16string ustr;

// Primitive codes, as DbType (Starcounter.Database.Data) and the DbPrimitiveType rows have them.
enum : uint8_t { T_STRING = 1, T_BINARY = 2, T_LONG = 3, T_ULONG = 4, T_DECIMAL = 5, T_FLOAT = 6,
                 T_DOUBLE = 7, T_REF = 8, T_BOOL = 10 };

// Status codes, as Starcounter.ErrorCodes names them.
enum : uint32_t { OK = 0, E_UNSPECIFIED = 999, E_NO_TRANSACTION = 4003, E_NOT_A_TYPE = 4019,
                  E_SCHEMA = 4177, E_INDEX_EXISTS = 4187, E_BAD_TYPE = 4226, E_INDEX_NOT_FOUND = 4229,
                  E_NULL = 4272, E_NOT_FOUND = 4273, E_CONFLICT = 8002 };

enum : int { CHANGE_INSERT = 1, CHANGE_UPDATE = 2, CHANGE_DELETE = 3 };

struct Value {
    bool set = false;
    uint64_t bits = 0;            // long, ulong, decimal (x 10^6), bool, reference id, float/double bits
    ustr s;
    std::vector<uint8_t> b;
};

struct Column {
    ustr name;
    uint8_t type = 0;
    bool nullable = true;
    ustr ref_table;               // referenced table, for references
    uint16_t owner = 0;           // the table that declares the column
    bool dropped = false;
    uint64_t token = 0;
};

// Mirrors StarColumnDefinitionLimited.
struct LimitedColumn {
    uint8_t type;
    uint8_t is_nullable;
    uint64_t token;
};

struct Table {
    uint16_t handle = 0;
    ustr name;                    // full name
    uint16_t base = 0;
    std::vector<Column> cols;     // system columns first, then the base's, then its own
    bool dropped = false;
    bool meta = false;            // a metadata table, whose rows the engine keeps
    uint64_t token = 0;
    std::vector<LimitedColumn> limited;
};

struct Index {
    ustr name;
    uint16_t table = 0;
    bool unique = false;
    std::vector<std::pair<ustr, bool>> cols;
    uint64_t handle = 0;
};

struct Record {
    uint16_t layout = 0;
    std::vector<Value> vals;
};

struct Transaction {
    uint32_t flags = 0;
    uint64_t start_version = 0;
    std::map<uint64_t, std::optional<Record>> writes;   // nullopt: deleted
    std::vector<uint64_t> order;
    std::map<uint64_t, int> state;
    std::map<uint64_t, uint16_t> deleted_layouts;
};

struct Engine {
    std::recursive_mutex mutex;
    std::map<uint16_t, Table> tables;
    std::vector<Index> indexes;
    std::map<uint64_t, Record> records;                 // committed
    std::map<uint64_t, uint64_t> versions;
    std::map<uint64_t, ustr> tokens;
    std::map<uint64_t, std::unique_ptr<Transaction>> transactions;
    std::map<uint64_t, uint64_t> contexts;             // context handle -> transaction handle
    uint64_t next_oid = 1;
    uint64_t next_transaction = 1;
    uint64_t next_index_handle = 1;
    uint64_t commit_version = 0;
    uint64_t generation = 0;
    std::string data_path;
    bool schema_dirty = false;
    void (*on_index_updated)(uint64_t, uint64_t) = nullptr;
};

Engine& engine();

// Sets the error text that star_metalayer_errbuf returns and gives back the code.
uint32_t fail(uint32_t code, const ustr& text);
const char16_t* errbuf_cstr();
ustr u(const char* s);
ustr from_ptr(const char16_t* s);
std::string narrow(const ustr& s);
// A buffer that lives until a number of later calls on the same thread.
const char16_t* scratch_cstr(const ustr& s);
// A StarString: int32 length, then UTF-16.
void* scratch_starstring(const ustr& s);

Transaction* context_transaction(uint64_t context, uint32_t& error);
// The record as the transaction sees it; null when absent.
const Record* read_record(Transaction* t, uint64_t oid);
Record* write_record(Transaction* t, uint64_t oid);
// The record as the context's transaction (or, without one, the committed state) sees it;
// null with 4273 when absent.
const Record* find_record(uint64_t context, uint64_t oid, uint32_t& error);
uint32_t create_record(Transaction* t, uint16_t layout, uint64_t oid);
uint32_t delete_record(Transaction* t, uint64_t oid);

Table* table_by_name(const ustr& name);
Table* table_by_handle(uint16_t handle);
bool is_derived_from(uint16_t layout, uint16_t base);
int column_index(const Table& t, const ustr& name);
ustr setspec_of(uint16_t layout);
uint64_t token_of(const ustr& name);
uint64_t find_token(const ustr& name);

uint32_t create_table(const ustr& name, const ustr& base, const std::vector<Column>& own, uint16_t& handle);
// After any change of tables, columns or indexes: rebuilds layout infos and the metadata rows;
// a change of indexes is told to the system callback.
void schema_changed(bool indexes_changed = false);
void create_metadata_tables();
void save();

// Property handles: table handle in the high 32 bits, column index in the low ones.
inline uint64_t property_handle(uint16_t table, uint32_t column) { return ((uint64_t)table << 32) | column; }

}  // namespace star

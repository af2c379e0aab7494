/*
 * Stand-in for SQLite.Interop.dll, the native half of the served System.Data.SQLite 1.0.115.5
 * package, which ships it for Windows and x86-64 only. Built on this machine against the
 * system's libsqlite3: each entry point the managed assembly imports is either a jump straight
 * to the libsqlite3 function of the same meaning, or (the "_interop" helpers) a small function
 * that calls libsqlite3 and also hands back the length of the returned text.
 * Functions that need SQLite internals (cursor and collation-sequence helpers) report an error.
 */
#include <stddef.h>
#include <string.h>

typedef struct sqlite3 sqlite3;
typedef struct sqlite3_stmt sqlite3_stmt;
typedef struct sqlite3_value sqlite3_value;
typedef struct sqlite3_context sqlite3_context;
typedef struct sqlite3_backup sqlite3_backup;
typedef struct sqlite3_blob sqlite3_blob;
typedef long long sqlite3_int64;
typedef unsigned long long sqlite3_uint64;

extern int sqlite3_open_v2(const char *, sqlite3 **, int, const char *);
extern int sqlite3_open16(const void *, sqlite3 **);
extern int sqlite3_close_v2(sqlite3 *);
extern int sqlite3_prepare_v2(sqlite3 *, const char *, int, sqlite3_stmt **, const char **);
extern int sqlite3_finalize(sqlite3_stmt *);
extern int sqlite3_reset(sqlite3_stmt *);
extern int sqlite3_changes(sqlite3 *);
extern const char *sqlite3_errmsg(sqlite3 *);
extern const char *sqlite3_bind_parameter_name(sqlite3_stmt *, int);
extern const char *sqlite3_column_database_name(sqlite3_stmt *, int);
extern const void *sqlite3_column_database_name16(sqlite3_stmt *, int);
extern const char *sqlite3_column_decltype(sqlite3_stmt *, int);
extern const void *sqlite3_column_decltype16(sqlite3_stmt *, int);
extern const char *sqlite3_column_name(sqlite3_stmt *, int);
extern const void *sqlite3_column_name16(sqlite3_stmt *, int);
extern const char *sqlite3_column_origin_name(sqlite3_stmt *, int);
extern const void *sqlite3_column_origin_name16(sqlite3_stmt *, int);
extern const char *sqlite3_column_table_name(sqlite3_stmt *, int);
extern const void *sqlite3_column_table_name16(sqlite3_stmt *, int);
extern const unsigned char *sqlite3_column_text(sqlite3_stmt *, int);
extern const void *sqlite3_column_text16(sqlite3_stmt *, int);
extern int sqlite3_column_bytes(sqlite3_stmt *, int);
extern int sqlite3_column_bytes16(sqlite3_stmt *, int);
extern const unsigned char *sqlite3_value_text(sqlite3_value *);
extern const void *sqlite3_value_text16(sqlite3_value *);
extern int sqlite3_value_bytes(sqlite3_value *);
extern int sqlite3_value_bytes16(sqlite3_value *);
extern int sqlite3_table_column_metadata(sqlite3 *, const char *, const char *, const char *,
    char const **, char const **, int *, int *, int *);
extern sqlite3_uint64 sqlite3_msize(void *);
extern const char *sqlite3_sourceid(void);
extern int sqlite3_compileoption_used(const char *);
extern const char *sqlite3_compileoption_get(int);
extern int sqlite3_create_function(sqlite3 *, const char *, int, int, void *,
    void (*)(sqlite3_context *, int, sqlite3_value **),
    void (*)(sqlite3_context *, int, sqlite3_value **),
    void (*)(sqlite3_context *));
extern int sqlite3_backup_finish(sqlite3_backup *);
extern void sqlite3_result_int(sqlite3_context *, int);
extern sqlite3 *sqlite3_context_db_handle(sqlite3_context *);
extern int sqlite3_blob_close(sqlite3_blob *);

#define EXPORT __attribute__((visibility("default")))
#define SQLITE_ERROR 1

/* A jump to the libsqlite3 function, arguments untouched. */
#if defined(__aarch64__)
#define TRAMPOLINE(name, target) __asm__(".text\n.globl " #name "\n.type " #name ",%function\n.p2align 2\n" #name ":\n\tb " #target "\n");
#elif defined(__x86_64__)
#define TRAMPOLINE(name, target) __asm__(".text\n.globl " #name "\n.type " #name ",@function\n.p2align 4\n" #name ":\n\tjmp " #target "@PLT\n");
#else
#error "SQLite.Interop stand-in: unsupported processor"
#endif

static int utf8_len(const char *p) { return p ? (int)strlen(p) : 0; }

static int utf16_bytes(const void *p)
{
    const unsigned short *s = (const unsigned short *)p;
    int n = 0;
    if (!s) return 0;
    while (s[n]) n++;
    return n * 2;
}

#define NAME_INTEROP(entry, fn) \
    EXPORT const char *entry(sqlite3_stmt *stmt, int i, int *len) \
    { const char *p = fn(stmt, i); *len = utf8_len(p); return p; }
#define NAME16_INTEROP(entry, fn) \
    EXPORT const void *entry(sqlite3_stmt *stmt, int i, int *len) \
    { const void *p = fn(stmt, i); *len = utf16_bytes(p); return p; }

NAME_INTEROP(SIa9b758d3ae2e9aea, sqlite3_bind_parameter_name)
NAME_INTEROP(SI7da3b9691a73b4a2, sqlite3_column_database_name)
NAME16_INTEROP(SIeea5cda6d9846aa5, sqlite3_column_database_name16)
NAME_INTEROP(SI8dd2c969f2a6a31e, sqlite3_column_decltype)
NAME16_INTEROP(SI9ea49276dcf9849f, sqlite3_column_decltype16)
NAME_INTEROP(SI64119fb980b7e962, sqlite3_column_name)
NAME16_INTEROP(SIc5d5610a73781fac, sqlite3_column_name16)
NAME_INTEROP(SIdeb28053ce71d5b4, sqlite3_column_origin_name)
NAME16_INTEROP(SI57335d3e329eea8d, sqlite3_column_origin_name16)
NAME_INTEROP(SI0fe7fecb92f1b44b, sqlite3_column_table_name)
NAME16_INTEROP(SI72b05b1ad5f34d61, sqlite3_column_table_name16)

EXPORT const unsigned char *SIe2cb515ade8c0235(sqlite3_stmt *stmt, int i, int *len)
{ const unsigned char *p = sqlite3_column_text(stmt, i); *len = sqlite3_column_bytes(stmt, i); return p; }
EXPORT const void *SIb84ee16d149e7562(sqlite3_stmt *stmt, int i, int *len)
{ const void *p = sqlite3_column_text16(stmt, i); *len = sqlite3_column_bytes16(stmt, i); return p; }
EXPORT const unsigned char *SI013768ea228eaf06(sqlite3_value *val, int *len)
{ const unsigned char *p = sqlite3_value_text(val); *len = sqlite3_value_bytes(val); return p; }
EXPORT const void *SIa8e1a742a358dc07(sqlite3_value *val, int *len)
{ const void *p = sqlite3_value_text16(val); *len = sqlite3_value_bytes16(val); return p; }

EXPORT const char *SI9bf461db9bf83c22(sqlite3 *db, int *len)
{ const char *p = sqlite3_errmsg(db); *len = utf8_len(p); return p; }

/* Prepares the first statement; the rest of the text and its length come back for the next. */
EXPORT int SIdca7c218fe9393fb(sqlite3 *db, const char *sql, int nbytes, sqlite3_stmt **stmt,
    const char **tail, int *len)
{
    int rc = sqlite3_prepare_v2(db, sql, nbytes, stmt, tail);
    *len = (*tail != NULL) ? (int)strlen(*tail) : 0;
    return rc;
}

EXPORT int SIc8c63d94dd03040b(sqlite3 *db, const char *dbName, const char *tableName,
    const char *columnName, char const **dataType, char const **collSeq, int *notNull,
    int *primaryKey, int *autoInc, int *dataTypeLen, int *collSeqLen)
{
    int rc = sqlite3_table_column_metadata(db, dbName, tableName, columnName, dataType, collSeq,
        notNull, primaryKey, autoInc);
    *dataTypeLen = utf8_len(*dataType);
    *collSeqLen = utf8_len(*collSeq);
    return rc;
}

EXPORT int SI24f5c83eaddd65e8(void *p) { return (int)sqlite3_msize(p); }

EXPORT const char *SI075258fe7332f5c9(void) { return "1.0.115.5"; }
EXPORT const char *SIab3ed5feb3c43f0c(void) { return sqlite3_sourceid(); }
EXPORT int SIada7f27769d7f95b(const char *name) { return sqlite3_compileoption_used(name); }
EXPORT const char *SIc2d8715ee8c9e908(int n) { return sqlite3_compileoption_get(n); }

EXPORT int SIa1d7e21a548b910c(sqlite3 *db) { return sqlite3_close_v2(db); }
EXPORT int SIdbbe1b52f304f379(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
EXPORT int SI7a4943591207dd14(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
EXPORT int SI6e6c544c028b2de9(sqlite3 *db) { return sqlite3_changes(db); }
EXPORT int SI7cd7250399b1ea60(sqlite3_backup *b) { return sqlite3_backup_finish(b); }
EXPORT int SIf8090240c1414098(sqlite3_blob *b) { return sqlite3_blob_close(b); }

/* last_rows_affected(): rows changed by the last statement; the EF6 provider's INSERT, UPDATE
 * and DELETE commands read it. */
static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc; (void)argv;
    sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

/* The other extension functions of the Windows build (extFuncs) are not part of libsqlite3. */
EXPORT int SIfcfad09d1b0a60ec(const char *fileName, const char *vfsName, int flags, int extFuncs,
    sqlite3 **db)
{
    int rc;
    (void)extFuncs;
    rc = sqlite3_open_v2(fileName, db, flags, vfsName);
    if (rc == 0)
        sqlite3_create_function(*db, "last_rows_affected", 0, 1, NULL, last_rows_affected, NULL, NULL);
    return rc;
}
EXPORT int SId00f524badf4f5cf(const void *fileName, const char *vfsName, int flags, int extFuncs,
    sqlite3 **db)
{
    (void)vfsName; (void)flags; (void)extFuncs;
    return sqlite3_open16(fileName, db);
}

EXPORT int SIb391996b7b633820(sqlite3 *db, const char *name, int nArg, int textRep, void *user,
    void (*func)(sqlite3_context *, int, sqlite3_value **),
    void (*step)(sqlite3_context *, int, sqlite3_value **),
    void (*final)(sqlite3_context *), int needCollSeq)
{
    (void)needCollSeq;
    return sqlite3_create_function(db, name, nArg, textRep, user, func, step, final);
}

/* These read SQLite internals that libsqlite3 does not expose. */
EXPORT const char *SI2b074e8cf29cb472(sqlite3_context *ctx, int *type, int *enc, int *len)
{ (void)ctx; *type = 0; *enc = 0; *len = 0; return NULL; }
EXPORT int SIc0bb4eab77f5a999(sqlite3_context *ctx, const void *a, int na, const void *b, int nb)
{ (void)ctx; (void)a; (void)na; (void)b; (void)nb; return 0; }
EXPORT int SI050169b0f137dcac(sqlite3_stmt *stmt, int cursor, sqlite3_int64 *rowid)
{ (void)stmt; (void)cursor; *rowid = 0; return SQLITE_ERROR; }
EXPORT int SI77ffe3fede90bfbb(sqlite3 *db, const char *dbName, const char *indexName,
    const char *columnName, int *sortOrder, int *onError, char const **collSeq, int *collSeqLen)
{
    (void)db; (void)dbName; (void)indexName; (void)columnName;
    *sortOrder = 0; *onError = 0; *collSeq = NULL; *collSeqLen = 0;
    return SQLITE_ERROR;
}
EXPORT int SI349980d776ee39ac(sqlite3_stmt *stmt, int db, int tableRootPage)
{ (void)stmt; (void)db; (void)tableRootPage; return -1; }

/* Entry points that are libsqlite3 functions as they are. */
TRAMPOLINE(SI32b0162a49ae8729, sqlite3_libversion)
TRAMPOLINE(SI00b5de0dbe05adc8, sqlite3_libversion_number)
TRAMPOLINE(SI609efcf96ea8408a, sqlite3_sourceid)
TRAMPOLINE(SIa26b8e5116b7d93b, sqlite3_compileoption_used)
TRAMPOLINE(SIc3b0ae4f7a27b7a8, sqlite3_compileoption_get)
TRAMPOLINE(SI768767362ea03a94, sqlite3_enable_shared_cache)
TRAMPOLINE(SI87a11c29fe1dc17b, sqlite3_enable_load_extension)
TRAMPOLINE(SIdc2e4e1ccfa9a043, sqlite3_load_extension)
TRAMPOLINE(SI70e4ec628dd7e188, sqlite3_overload_function)
TRAMPOLINE(SIf8a71e249d9c661f, sqlite3_malloc)
TRAMPOLINE(SI6e539204336d5b4b, sqlite3_malloc64)
TRAMPOLINE(SI19b2677a019ab7ab, sqlite3_realloc)
TRAMPOLINE(SI4bf5a93645714882, sqlite3_realloc64)
TRAMPOLINE(SI8a3a9f59ab5f24ee, sqlite3_msize)
TRAMPOLINE(SIfc350ae509dc2b53, sqlite3_free)
TRAMPOLINE(SI3723ba2973e3b57b, sqlite3_interrupt)
TRAMPOLINE(SI3f596ca698b243fc, sqlite3_last_insert_rowid)
TRAMPOLINE(SIf216ef3874529d42, sqlite3_changes)
TRAMPOLINE(SIc001296960f3e921, sqlite3_memory_used)
TRAMPOLINE(SI919f742193b92a4b, sqlite3_memory_highwater)
TRAMPOLINE(SIa62692883d0c456a, sqlite3_shutdown)
TRAMPOLINE(SI8e33e5864c547f3f, sqlite3_busy_timeout)
TRAMPOLINE(SIa3401e98cbad673e, sqlite3_clear_bindings)
TRAMPOLINE(SId6deafdcc0c75049, sqlite3_bind_blob)
TRAMPOLINE(SI5b7374ef2d63d8eb, sqlite3_bind_double)
TRAMPOLINE(SIde347320a2d725fa, sqlite3_bind_int)
TRAMPOLINE(SI46481015c7f49c68, sqlite3_bind_int64)
TRAMPOLINE(SIa618e7f1e95b5c32, sqlite3_bind_null)
TRAMPOLINE(SI2bc16556d60ccfcd, sqlite3_bind_text)
TRAMPOLINE(SI31a566678d8c54ab, sqlite3_bind_parameter_count)
TRAMPOLINE(SIb3f045f05d2d1b0e, sqlite3_bind_parameter_index)
TRAMPOLINE(SIf8ee6276be88ce12, sqlite3_column_count)
TRAMPOLINE(SI9c6d7cd7b7d38055, sqlite3_step)
TRAMPOLINE(SIb4089165600bb7f5, sqlite3_stmt_readonly)
TRAMPOLINE(SIa3f7b31190ce0815, sqlite3_column_double)
TRAMPOLINE(SIbff6307869d58daf, sqlite3_column_int)
TRAMPOLINE(SIf8364af380546f2d, sqlite3_column_int64)
TRAMPOLINE(SIbc9b0b73a965892b, sqlite3_column_blob)
TRAMPOLINE(SId99ac2a61d035e11, sqlite3_column_bytes)
TRAMPOLINE(SI989b754accd7cddf, sqlite3_column_bytes16)
TRAMPOLINE(SI4983499b64278231, sqlite3_column_type)
TRAMPOLINE(SIf86df75514f4442f, sqlite3_create_collation)
TRAMPOLINE(SI12a7c0808f3f99f2, sqlite3_aggregate_count)
TRAMPOLINE(SI4abff63f9a080046, sqlite3_value_blob)
TRAMPOLINE(SIea8388f7613ed158, sqlite3_value_bytes)
TRAMPOLINE(SIe7632ce587b97772, sqlite3_value_bytes16)
TRAMPOLINE(SI863e1ae0679961f5, sqlite3_value_double)
TRAMPOLINE(SIf356c1132676af25, sqlite3_value_int)
TRAMPOLINE(SIe57aa77c8884d3f9, sqlite3_value_int64)
TRAMPOLINE(SIa0f9dd1158cbfb0c, sqlite3_value_type)
TRAMPOLINE(SIfca3960780d005fa, sqlite3_result_blob)
TRAMPOLINE(SI24bb313f312e2857, sqlite3_result_double)
TRAMPOLINE(SIca6f27da046939cc, sqlite3_result_error)
TRAMPOLINE(SI633e1c91fb9a8aa1, sqlite3_result_error_code)
TRAMPOLINE(SI69d8a1d378771295, sqlite3_result_error_toobig)
TRAMPOLINE(SI943321d364f02e5d, sqlite3_result_error_nomem)
TRAMPOLINE(SI23e7cf9c8e559e93, sqlite3_result_value)
TRAMPOLINE(SI4987aea8bdedf163, sqlite3_result_zeroblob)
TRAMPOLINE(SIcd6b4ac0aeff7202, sqlite3_result_int)
TRAMPOLINE(SI1527d54f96ad891e, sqlite3_result_int64)
TRAMPOLINE(SI21d24eac30bb9014, sqlite3_result_null)
TRAMPOLINE(SI9196a02c851acbfb, sqlite3_result_text)
TRAMPOLINE(SI79f6c64948ab63d2, sqlite3_aggregate_context)
TRAMPOLINE(SI462a496f3247faf2, sqlite3_bind_text16)
TRAMPOLINE(SI36e67160052f7f69, sqlite3_result_error16)
TRAMPOLINE(SIc38599462746964c, sqlite3_result_text16)
TRAMPOLINE(SI4ceb9ee614df7639, sqlite3_busy_handler)
TRAMPOLINE(SI0a8f1a0337a9feb7, sqlite3_progress_handler)
TRAMPOLINE(SI2c7820fd77bf7594, sqlite3_set_authorizer)
TRAMPOLINE(SI546abd8b90c0f48d, sqlite3_update_hook)
TRAMPOLINE(SIfd52d1389825aac4, sqlite3_commit_hook)
TRAMPOLINE(SI824276b89178ecbe, sqlite3_trace)
TRAMPOLINE(SI3f8b1cdb4dc92eff, sqlite3_trace_v2)
TRAMPOLINE(SI0e7c9abcb195c68c, sqlite3_limit)
TRAMPOLINE(SIa069da76968b7553, sqlite3_config) /* sqlite3_config_none */
TRAMPOLINE(SIf4199c70bfb81a15, sqlite3_db_config) /* sqlite3_db_config_charptr */
TRAMPOLINE(SI066df4a47deb7b95, sqlite3_db_status)
TRAMPOLINE(SIea4313bfab0cfe57, sqlite3_rollback_hook)
TRAMPOLINE(SI7f41c842e0d89557, sqlite3_db_handle)
TRAMPOLINE(SIe68a75d48671c8a5, sqlite3_db_release_memory)
TRAMPOLINE(SI61a330d2e855b61b, sqlite3_db_filename)
TRAMPOLINE(SI989b06a5a9b937fe, sqlite3_db_readonly)
TRAMPOLINE(SIae9562605f0b7c06, sqlite3_next_stmt)
TRAMPOLINE(SIdba35b6dcb77d463, sqlite3_exec)
TRAMPOLINE(SI6d14611bb8b2c8bc, sqlite3_release_memory)
TRAMPOLINE(SI3d45b939740dff51, sqlite3_get_autocommit)
TRAMPOLINE(SI07646c0ac405baf1, sqlite3_extended_result_codes)
TRAMPOLINE(SI45d842f2d2322061, sqlite3_errcode)
TRAMPOLINE(SI03ee1370ff2172fd, sqlite3_extended_errcode)
TRAMPOLINE(SIdfd4d81e1791b463, sqlite3_errstr)
TRAMPOLINE(SI950480ab972e108d, sqlite3_log)
TRAMPOLINE(SIb6d52d8cb2f1045a, sqlite3_file_control)
TRAMPOLINE(SI83d1cf4976f57337, sqlite3_backup_init)
TRAMPOLINE(SI8d676d5954c732bc, sqlite3_backup_step)
TRAMPOLINE(SIa2a6050a8dbd3b7a, sqlite3_backup_remaining)
TRAMPOLINE(SI9cb7692f61998485, sqlite3_backup_pagecount)
TRAMPOLINE(SI00f2097672333949, sqlite3_blob_close)
TRAMPOLINE(SIc28b5d2d1f102994, sqlite3_blob_bytes)
TRAMPOLINE(SI327cfc7a6b1fd1fb, sqlite3_blob_open)
TRAMPOLINE(SIe25e8f29ef2a78eb, sqlite3_blob_read)
TRAMPOLINE(SI1ae480d1861ed022, sqlite3_blob_reopen)
TRAMPOLINE(SI674c3bc07fc17979, sqlite3_blob_write)
TRAMPOLINE(SIfdb97bb7d9d0d622, sqlite3_declare_vtab)
TRAMPOLINE(SI1c7a7970970b9619, sqlite3_mprintf)
TRAMPOLINE(SI7164645d0504ae24, sqlite3session_memory_used)
TRAMPOLINE(SIf499bb5c421377e7, sqlite3session_create)
TRAMPOLINE(SI6901b186cfd089f2, sqlite3session_delete)
TRAMPOLINE(SIef12447577961bdf, sqlite3session_enable)
TRAMPOLINE(SI3efc17e9bbe52434, sqlite3session_indirect)
TRAMPOLINE(SI72621cc08869a205, sqlite3session_attach)
TRAMPOLINE(SI94d8f51c6c1db577, sqlite3session_table_filter)
TRAMPOLINE(SIe6405dfd7b63ead9, sqlite3session_changeset)
TRAMPOLINE(SIecd4a7ef4a5968a1, sqlite3session_diff)
TRAMPOLINE(SIb4e97c410be9a2cf, sqlite3session_patchset)
TRAMPOLINE(SI75fe921d50a95fe0, sqlite3session_isempty)
TRAMPOLINE(SI1bc1bc471c8cd143, sqlite3changeset_start)
TRAMPOLINE(SI8162bd921f89d839, sqlite3changeset_start_v2)
TRAMPOLINE(SI783104ea11038afc, sqlite3changeset_next)
TRAMPOLINE(SI588da80b6a264802, sqlite3changeset_op)
TRAMPOLINE(SI9517b76a4f0b657e, sqlite3changeset_pk)
TRAMPOLINE(SIf21356bf3fa1a8ef, sqlite3changeset_old)
TRAMPOLINE(SI52058dea2268cd04, sqlite3changeset_new)
TRAMPOLINE(SI568a7d0a1f4d0ff4, sqlite3changeset_conflict)
TRAMPOLINE(SI5b2b3e8bff031a75, sqlite3changeset_fk_conflicts)
TRAMPOLINE(SIf71b64d343ddea8b, sqlite3changeset_finalize)
TRAMPOLINE(SI6cfa851319f410c1, sqlite3changeset_invert)
TRAMPOLINE(SI9662fa92cee70cf1, sqlite3changeset_concat)
TRAMPOLINE(SI5c7fb49466251e7d, sqlite3changegroup_new)
TRAMPOLINE(SI979d7afd84d6f0ca, sqlite3changegroup_add)
TRAMPOLINE(SIc26100c97b176329, sqlite3changegroup_output)
TRAMPOLINE(SI12409cae6ddf2f1e, sqlite3changegroup_delete)
TRAMPOLINE(SIcc134e65c80c0c61, sqlite3changeset_apply)
TRAMPOLINE(SIf8b1716e85b0e192, sqlite3changeset_apply_strm)
TRAMPOLINE(SIec91f505db92f298, sqlite3changeset_concat_strm)
TRAMPOLINE(SI3d527d6e902c8427, sqlite3changeset_invert_strm)
TRAMPOLINE(SI2b5f6f3d24eb7ba3, sqlite3changeset_start_strm)
TRAMPOLINE(SI2409c7e1eb500ce9, sqlite3changeset_start_v2_strm)
TRAMPOLINE(SI88974d2e6bd51eff, sqlite3session_changeset_strm)
TRAMPOLINE(SIdc6920f226dceb74, sqlite3session_patchset_strm)
TRAMPOLINE(SI150953dc62f0a879, sqlite3changegroup_add_strm)
TRAMPOLINE(SI50a9b553ac0b2e2a, sqlite3changegroup_output_strm)

/* Stand-in for the "Microsoft Access Driver (*.mdb)" ODBC driver (see README): it defines only
   SQLDriverConnect, turns Dbq= into Database= and hands on to the SQLite ODBC driver, which it is
   linked against, so unixODBC finds every other ODBC function there. The .mdb is an SQLite file. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND hwnd, SQLCHAR *in, SQLSMALLINT inLength, SQLCHAR *out,
    SQLSMALLINT outMax, SQLSMALLINT *outLength, SQLUSMALLINT completion)
{
    typedef SQLRETURN SQL_API (*connect_fn)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT,
        SQLSMALLINT *, SQLUSMALLINT);
    connect_fn next = (connect_fn)dlsym(RTLD_NEXT, "SQLDriverConnect");
    size_t length = inLength == SQL_NTS ? strlen((char *)in) : (size_t)inLength;
    char *text = calloc(length + 16, 1), *dbq;
    memcpy(text, in, length);
    for (dbq = text; (dbq = strcasestr(dbq, "dbq=")) != NULL; dbq += 4) {
        if (dbq == text || dbq[-1] == ';') {
            memmove(dbq + 9, dbq + 4, strlen(dbq + 4) + 1);
            memcpy(dbq, "Database=", 9);
            break;
        }
    }
    SQLRETURN result = next(hdbc, hwnd, (SQLCHAR *)text, SQL_NTS, out, outMax, outLength, completion);
    free(text);
    return result;
}

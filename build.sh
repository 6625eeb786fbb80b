#!/usr/bin/env bash
# Installs what is missing from Debian's packages, builds everything (the stand-ins included) into
# out/ and runs the tests. "bash build.sh --no-test" only builds.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-devel libgdiplus xvfb xauth fonts-dejavu-core unixodbc unixodbc-dev libsqliteodbc gcc"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
native=stubs/native
odbc=/usr/lib/$(gcc -dumpmachine)/odbc
gcc -shared -fPIC -o $native/libwinspool.drv.so $native/winspool.c

gcc -shared -fPIC -o $native/libaccessodbc.so $native/access_odbc.c -ldl \
  -Wl,--no-as-needed "$odbc/libsqlite3odbc.so" -Wl,-rpath,"$odbc"
printf '[Microsoft Access Driver (*.mdb)]\nDriver=%s\n' "$PWD/$native/libaccessodbc.so" > $native/odbcinst.ini
dotnet build PccPlus.slnx -nologo -v q
[ "${1:-}" = --no-test ] && exit 0
export MONO_IOMAP=all ODBCSYSINI="$PWD/$native"
xvfb-run -a dotnet test PccPlus.slnx --no-build -nologo

#!/usr/bin/env bash
# Starts the program from out/ (build it first with build.sh), under xvfb-run when there is no
# display. The stand-ins' printers are the folders under STUB_PRINTERS (default: printers here).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all ODBCSYSINI="$root/stubs/native"
export STUB_PRINTERS=$(realpath -m "${STUB_PRINTERS:-$root/printers}")
mkdir -p "$STUB_PRINTERS"
cd "$root/out"
# Pedb opens its chart images under a fixed Windows folder, which under mono is a file-name prefix
# in the working directory: put the placeholders there under those names.
prefix=$(sed -n 's/.*string imagePath = @"\(.*\)";.*/\1/p' "$root/PccPlusPlugInPedb/src/Pedb.cs")
for gif in data/*.gif; do cp "$gif" "$prefix\\$(basename "$gif")"; done
if [ -n "${DISPLAY:-}" ]; then exec mono PccPlusWinApplication.exe; fi
exec xvfb-run -a mono PccPlusWinApplication.exe

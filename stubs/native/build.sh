#!/usr/bin/env bash
# Builds the Windows API stand-ins into stubs/native/bin; put that folder on LD_LIBRARY_PATH.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
for lib in kernel32 user32 rpcrt4; do
  gcc -shared -fPIC -Wall -o "bin/lib$lib.so" "$lib.c"
done

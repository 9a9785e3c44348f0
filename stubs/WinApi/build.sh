#!/bin/bash
# Builds the Windows API stand-in that SelbeBex.dll.config maps kernel32 and user32 to under Mono.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libwinapi.so winapi.c

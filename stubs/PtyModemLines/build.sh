#!/bin/bash
# Builds the pty modem-line stand-in; tests that open a serial port load it with LD_PRELOAD.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libptymodemlines.so ptymodemlines.c -ldl

#!/bin/bash
# Builds the USB board stand-in (libmpusbapi.so); MPUSB tests put it beside HEROMPUSBDrv.dll.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libmpusbapi.so mpusbboard.c

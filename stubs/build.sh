#!/bin/sh
# Builds the native stand-ins: libkernel32.so and libuser32.so into stubs/lib/ (found by Mono
# through LD_LIBRARY_PATH) and the game stand-in stubs/SSFIV/SSFIV. Needs gcc and libx11-dev.
set -e
cd "$(dirname "$0")"
mkdir -p lib
gcc -O2 -shared -fPIC -o lib/libkernel32.so kernel32/kernel32.c
gcc -O2 -shared -fPIC -o lib/libuser32.so user32/user32.c -lX11
gcc -O2 -no-pie -o SSFIV/SSFIV SSFIV/SSFIV.c -lX11 -lpthread

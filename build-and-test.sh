#!/usr/bin/env bash
# Builds the plug-in, the host stand-in, libuser32.so and the tests into bin/, then runs the
# tests one at a time under Xvfb (they drive windows and type keys).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ShortKeys.Tests.csproj
gcc -shared -fPIC -Wall -O2 -o bin/libuser32.so stubs/user32/user32.c -lX11
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe" \
    bin/ShortKeys.Tests.dll -parallel none -noshadow

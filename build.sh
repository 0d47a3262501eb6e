#!/bin/sh
# Builds everything (the library, both programs' parts, the stand-ins) and runs all tests.
#   ./build.sh            build and test
#   ./build.sh --no-test  build only
set -e
cd "$(dirname "$0")"
dotnet build Cloning.slnx -nologo -v q
# Native stand-ins for the Win32 entries the Windows Forms program imports (stubs/win32).
for dir in 002_CloningMac/src/Projector_Data_Cloning_Application/bin tests/Cloning.Tests/bin; do
    for lib in user32 kernel32 shell32; do
        gcc -shared -fPIC -o "$dir/lib$lib.so" stubs/win32/win32.c
    done
done
[ "$1" = "--no-test" ] && exit 0
runner=$(dotnet msbuild tests/Cloning.Tests/Cloning.Tests.csproj -getProperty:PkgXunit_runner_console)/tools/net472/xunit.console.exe
# Tests run in a private network namespace (stubs/netns.sh), with their own home and temp folders
# so that the program's registry, settings and files stay apart from the user's.
scratch=$(mktemp -d)
mkdir -p "$scratch/home" "$scratch/tmp"
status=0
HOME="$scratch/home" TMPDIR="$scratch/tmp" MONO_IOMAP=all \
    stubs/netns.sh mono --debug "$runner" tests/Cloning.Tests/bin/Cloning.Tests.dll -noshadow -noappdomain -parallel none \
    -xml "$scratch/results.xml" || status=$?
# The plain summary line: N passed, N failed.
[ -f "$scratch/results.xml" ] && sed -n 's/.*<assembly .* total="\([0-9]*\)" passed="\([0-9]*\)" failed="\([0-9]*\)".*/\2 passed, \3 failed/p' "$scratch/results.xml"
exit $status

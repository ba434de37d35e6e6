#!/usr/bin/env bash
# Stand-in installer: lays out under ROOT an app installed at VERSION from the releases feed FEED, as
# SquirrelUpdateHelper expects it: ROOT/Update.exe (the stand-in in stubs/Update), ROOT/packages with
# that version's RELEASES line and package file, and the app folder ROOT/app-VERSION, which it prints.
# Usage: stubs/install.sh ROOT FEED VERSION
set -euo pipefail
mkdir -p "$1"
root=$(cd "$1" && pwd)
feed=$(cd "$2" && pwd)
version=$3
dotnet build "$(dirname "$0")/Update" -o "$root" -nologo -v quiet >/dev/null
mv -f "$root/Update" "$root/Update.exe"
mkdir -p "$root/packages" "$root/app-$version"
line=$(grep -- "-$version-full.nupkg " "$feed/RELEASES")
echo "$line" > "$root/packages/RELEASES"
cp "$feed/$(echo "$line" | cut -d' ' -f2)" "$root/packages/"
# The library's paths are Windows-style (..\Update.exe); Linux reads \ as part of a name, so the
# app folder gets links by those names.
cd "$root/app-$version"
ln -sfn ../Update.exe '..\Update.exe'
ln -sfn ../packages '..\packages'
ln -sfn ../packages/RELEASES '..\packages\RELEASES'
pwd

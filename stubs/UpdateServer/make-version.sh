#!/bin/bash
# Puts a game version into a stand-in repository: each file LZMA-compressed as <file>.zip, and the two maps.
# usage: make-version.sh <repository> <gameId> <version> <folder with the version's files>
set -e
repo=$1; game=$2; version=$3; files=$(cd "$4" && pwd)
patch="$repo/$game/$version/Patch"
mkdir -p "$patch"
: > "$patch/FileInfoMap_${game}_$version.dat"
: > "$patch/PatchFileInfo_${game}_$version.dat"
(cd "$files" && find . -type f | sed 's#^\./##') | while read -r name; do
    mkdir -p "$(dirname "$patch/$name")"
    xz --format=lzma -c "$files/$name" > "$patch/$name.zip"
    printf '%s\t%s\t%s\t1\n' "$name" "$(stat -c %s "$files/$name")" "$(sha1sum < "$files/$name" | cut -d' ' -f1)" >> "$patch/FileInfoMap_${game}_$version.dat"
    printf '%s\t%s\t%s\tPlain\t1\n' "$name" "$(stat -c %s "$patch/$name.zip")" "$(sha1sum < "$patch/$name.zip" | cut -d' ' -f1)" >> "$patch/PatchFileInfo_${game}_$version.dat"
done
for map in FileInfoMap PatchFileInfo; do
    xz --format=lzma -c "$patch/${map}_${game}_$version.dat" > "$patch/${map}_${game}_$version.dat.zip"
    rm "$patch/${map}_${game}_$version.dat"
done

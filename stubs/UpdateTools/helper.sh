#!/bin/sh
# Stand-in for the lobby's updater helper and guard process (one program, named by aa.a.om());
# not the real thing.
# With an argument it is the updater helper: the argument is a JSON file
# {sourceDirectory, targetDirectory, files: [relative paths]}; it copies each listed file from the
# source folder to the target folder (Debian's jq and cp), prints a line per file, and exits 0,
# or non-zero when a copy fails.
# Without one it is the guard: it appends each heartbeat line read on stdin to guard.log beside
# itself until stdin closes. It watches and restarts nothing.
set -e
if [ $# -gt 0 ]; then
    src=$(jq -r .sourceDirectory "$1")
    dst=$(jq -r .targetDirectory "$1")
    jq -r '.files[]' "$1" | while IFS= read -r f; do
        mkdir -p "$dst/$(dirname "$f")"
        cp -f "$src/$f" "$dst/$f"
        echo "replaced $f"
    done
    exit 0
fi
log="$(dirname "$0")/guard.log"
while IFS= read -r line; do
    echo "$line" >> "$log"
done

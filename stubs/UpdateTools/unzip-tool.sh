#!/bin/sh
# Stand-in for the console unzip tool the lobby runs to unpack game archives (aa.a.fj(), a
# 7-Zip style tool); not the real thing. It takes 7-Zip's command line "x <archive> -o<folder> [-y]"
# and unpacks zip archives with Debian's unzip, printing "100%" when done; any other command
# line, or a failure, is reported on stderr with a non-zero exit.
if [ "$1" != "x" ] || [ $# -lt 3 ]; then
    echo "unzip-tool: unsupported command line: $*" >&2
    exit 2
fi
archive="$2"
out=""
shift 2
for a in "$@"; do
    case "$a" in
        -o*) out="${a#-o}" ;;
    esac
done
if [ -z "$out" ] || [ ! -f "$archive" ]; then
    echo "unzip-tool: cannot open $archive" >&2
    exit 2
fi
mkdir -p "$out"
unzip -o -q "$archive" -d "$out" || { echo "unzip-tool: cannot unpack $archive" >&2; exit 2; }
echo "100%"

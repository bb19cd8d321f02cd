#!/bin/sh
# Stand-in for the flash tool's RFlash.bat: writes the camera's user page as Intel HEX to its
# argument, or else to userpage.hex; with no argument it answers only in programming mode.
dir="${LSI_CAMERA_STATE_DIR:-${TMPDIR:-/tmp}/lsiastro-camera}"
page="$dir/userpage"
[ -n "$1" ] || [ -f "$dir/programming" ] || exit 1
[ -f "$page" ] || { mkdir -p "$dir"; echo "ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff" > "$page"; }
awk 'function record(text,   sum, i) {
         for (i = 1; i < length(text); i += 2) sum += index("0123456789ABCDEF", substr(text, i, 1)) * 16 + index("0123456789ABCDEF", substr(text, i + 1, 1)) - 17
         printf ":%s%02X\n", text, (256 - sum % 256) % 256
     }
     { data = ""; for (i = 1; i <= 16; i++) data = data toupper($i); record("020000048080"); record("10000000" data); print ":00000001FF" }' "$page" > "${1:-userpage.hex}"

#!/bin/sh
# Stand-in for the flash tool's flashbatchd.bat: programs the given firmware file into the camera
# stand-in (records it in the state folder) and ends programming mode.
dir="${LSI_CAMERA_STATE_DIR:-${TMPDIR:-/tmp}/lsiastro-camera}"
[ -f "$1" ] || exit 1
mkdir -p "$dir"
echo "$1" > "$dir/firmware"
rm -f "$dir/programming"

#!/bin/sh
# Stand-in for the flash tool's WFlash.bat: writes one byte of the camera's user page
# (arguments: start address, end address, value) into the camera stand-in's state folder.
dir="${LSI_CAMERA_STATE_DIR:-${TMPDIR:-/tmp}/lsiastro-camera}"
page="$dir/userpage"
mkdir -p "$dir"
[ -f "$page" ] || echo "ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff" > "$page"
awk -v a=$(( $1 )) -v v=$(printf '%02x' $(( $3 ))) '{ $(a + 1) = v; print }' "$page" > "$page.new" && mv "$page.new" "$page"

#!/bin/sh
# Stand-in for the flash tool's resetFirmwareMode.bat: ends the camera stand-in's programming mode.
dir="${LSI_CAMERA_STATE_DIR:-${TMPDIR:-/tmp}/lsiastro-camera}"
rm -f "$dir/programming"

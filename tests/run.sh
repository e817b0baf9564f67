#!/bin/bash
# Builds the program and runs its tests under Mono: the Ethernet tests (Category=Ethernet)
# inside a network namespace of their own, where the stand-in Ethernet camera listens and
# the test camera's link-local address is on the loopback (needs root); the others as they
# are, with a virtual display. Ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
TESTS=tests/INFINITYHDCapture.Tests
dotnet build "$TESTS" -nologo -v q || exit 1

LOG=$(mktemp)
NS=hdcamtest$$
cleanup() { [ -n "${CAMERA:-}" ] && kill "$CAMERA"; ip netns del "$NS" 2>/dev/null; rm -f "$LOG"; }
trap cleanup EXIT

xvfb-run -a dotnet test "$TESTS" --no-build --filter "Category!=Ethernet" | tee -a "$LOG"
status=${PIPESTATUS[0]}

ip netns add "$NS" || exit 1
in_ns() { ip netns exec "$NS" "$@"; }
in_ns ip link set lo up
in_ns ip addr add 169.254.109.32/32 dev lo
# Other link-local addresses go to a veth pair that leads nowhere, so their pings go unanswered.
in_ns ip link add hdcam0 type veth peer name hdcam1
in_ns ip link set hdcam0 up
in_ns ip link set hdcam1 up
in_ns ip route add 169.254.0.0/16 dev hdcam0
ip netns exec "$NS" "$TESTS/bin/Debug/net48/camera_tcp" 23 >/dev/null 2>&1 &
CAMERA=$!
in_ns dotnet test "$TESTS" --no-build --filter "Category=Ethernet" | tee -a "$LOG"
[ "${PIPESTATUS[0]}" -ne 0 ] && status=1

passed=$(grep -oE "Passed: +[0-9]+" "$LOG" | awk '{s += $2} END {print s + 0}')
failed=$(grep -oE "Failed: +[0-9]+" "$LOG" | awk '{s += $2} END {print s + 0}')
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]

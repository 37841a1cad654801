#!/usr/bin/env bash
# Runs COMMAND on the PC side of two network namespaces joined by a veth pair, with the controller
# stand-in (stubs/OppdController) answering in the other namespace, and a pty pair (socat) as the
# serial line to it. Nothing is sent on this machine's own interfaces. Run as root after the build
# (the stand-in runs from its build output). The addresses reach COMMAND as OPPD_* variables.
# usage: ./netns.sh COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
pc=oppd-pc
dev=oppd-dev
export OPPD_LOCAL_IP=192.168.250.1 OPPD_DEVICE_IP=192.168.250.2 OPPD_DEVICE_MASK=255.255.255.0
export OPPD_DEVICE_GW=192.168.250.254 OPPD_DEVICE_MAC=FC-F1-CD-00-31-22 OPPD_DEVICE_HOST=OPPD-STANDIN
export OPPD_DEVICE_VERSION=4.3 OPPD_DEVICE_SERIES=801,002
work=$(mktemp -d)
pids=()
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    ip netns del $pc 2>/dev/null || true
    ip netns del $dev 2>/dev/null || true
    rm -rf "$work"
}
trap cleanup EXIT
ip netns del $pc 2>/dev/null || true
ip netns del $dev 2>/dev/null || true
ip netns add $pc
ip netns add $dev
ip link add oppd-pc0 netns $pc type veth peer name oppd-dev0 netns $dev
ip -n $pc addr add $OPPD_LOCAL_IP/24 dev oppd-pc0
ip -n $dev addr add $OPPD_DEVICE_IP/24 dev oppd-dev0
for ns in $pc $dev; do ip -n $ns link set lo up; done
ip -n $pc link set oppd-pc0 up
ip -n $dev link set oppd-dev0 up

gcc -shared -fPIC -o "$work/ptyshim.so" "$here/stubs/SerialShim/ptyshim.c" -ldl
socat pty,raw,echo=0,link="$work/tty-pc" pty,raw,echo=0,link="$work/tty-dev" & pids+=($!)
export OPPD_SERIAL_PORT="$work/tty-pc"
while [ ! -e "$work/tty-dev" ]; do sleep 0.1; done

ip netns exec $dev mono "$here/stubs/OppdController/bin/Debug/net48/OppdController.exe" \
    --ip $OPPD_DEVICE_IP --mask $OPPD_DEVICE_MASK --gw $OPPD_DEVICE_GW --mac $OPPD_DEVICE_MAC \
    --host $OPPD_DEVICE_HOST --version $OPPD_DEVICE_VERSION --series1 801 --series2 002 \
    --serial "$work/tty-dev" > "$work/standin.log" 2>&1 & pids+=($!)
for _ in $(seq 100); do grep -q stand-in "$work/standin.log" && break; sleep 0.1; done
cat "$work/standin.log"

ip netns exec $pc env LD_PRELOAD="$work/ptyshim.so" "$@"

#!/usr/bin/env bash
# Runs a command in a private network namespace: loopback plus a veth pair on 10.213.0.0/24,
# so the app's local server and UDP broadcasts reach nothing outside this machine.
exec unshare -n bash -c 'set -e
ip link set lo up
ip link add v0 type veth peer name v1
ip addr add 10.213.0.1/24 dev v0
ip link set v0 up
ip link set v1 up
exec "$@"' netns "$@"

#!/usr/bin/env bash
# Stand-in for a Yomani payment terminal: connects to Talrovo's terminal service on port $1 of this machine
# and answers each request line (SALE 12.50) with $2 (OK <card brand> or ERROR <code>), noting each
# request on its standard error.
export ANSWER="$2"
exec socat TCP:127.0.0.1:"$1" SYSTEM:'while read -r line; do echo "$line" >&2; echo "$ANSWER"; done'

#!/usr/bin/env bash
# Stand-in for a CCV payment terminal on serial port COM$1: makes COM$1 in the working folder (a pty, by
# socat) and answers each request line (12.50 EUR) with $2 (<card type>;<result>;<status>), noting each
# request on its standard error.
export ANSWER="$2"
exec socat pty,link=COM"$1",raw,echo=0 SYSTEM:'while read -r line; do echo "$line" >&2; echo "$ANSWER"; done'

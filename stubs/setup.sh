#!/usr/bin/env bash
# Setup for build, start and tests on Debian (as root; idempotent): installs the packages, starts CUPS and
# adds the receipt-printer stand-in, a CUPS queue EPSON_TM-T20 on cups-pdf that turns each print into a
# PDF in $HOME/PDF (raw jobs keep their bytes in /var/spool/cups/d<job>-001).
set -e
packages="mono-devel libgdiplus xvfb xauth cups printer-driver-cups-pdf poppler-utils gcc socat python3"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
if ! pgrep -x cupsd >/dev/null; then
    cupsd
fi
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
if ! lpstat -p EPSON_TM-T20 >/dev/null 2>&1; then
    lpadmin -p EPSON_TM-T20 -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -o printer-error-policy=abort-job
fi

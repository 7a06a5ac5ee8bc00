#!/bin/sh
# Stand-in for DCA's consent program (the dialog of the Intel Computing Improvement Program). Its presence tells the
# service that DCA is installed; run, it records that it was asked in stubs/dca-consent.log and exits 0.
echo "$(date '+%F %T') $*" >> "$(dirname "$0")/dca-consent.log"

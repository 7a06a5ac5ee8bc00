#!/bin/sh
# Stand-in for the service helper, the product's program in the user's desktop session that opens a folder, shows the
# folder dialog, updates the tray's language and opens DCA's consent dialog. It records what it was asked in
# stubs/service-helper.log and exits 0.
echo "$(date '+%F %T') $*" >> "$(dirname "$0")/service-helper.log"

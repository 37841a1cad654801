#!/usr/bin/env bash
# The one command (README): installs what a clean machine lacks, builds every project of the suite,
# then runs the tests inside the network namespaces of netns.sh, with the controller stand-in.
# Run as root from the checkout.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v socat >/dev/null || need+=(socat)
command -v ip >/dev/null || need+=(iproute2)
command -v gcc >/dev/null || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
dotnet build OppdSuite.slnx
./netns.sh dotnet test OppdSuite.slnx --no-build

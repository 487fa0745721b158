#!/bin/sh
# Starts BMCLogCollector with the stand-ins: the SCOM management group file, the BMC Management
# Utility in stubs/bmu/ (set as "Install Path" in Mono's registry) and the BMCs' SEL files.
# The log lands in the current folder.
stubs=$(cd "$(dirname "$0")" && pwd)
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$HOME/.bmclogcollector-registry}"
export MANAGEMENT_GROUP_FILE="${MANAGEMENT_GROUP_FILE:-$stubs/example/managementgroup.txt}"
export BMC_SEL_DIR="${BMC_SEL_DIR:-$stubs/example/sel}"
key="$MONO_REGISTRY_PATH/LocalMachine/software/torritix computer corporation/openmanage/bmc management utility"
mkdir -p "$key"
echo "<values><value name=\"Install Path\" type=\"string\">$stubs/bmu/</value></values>" > "$key/values.xml"
exec mono "$stubs/../src/bin/Debug/net48/BMCLogCollector.exe"

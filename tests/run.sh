#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb, each run with a fresh Mono registry.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build WindowsSyranexInstaller.slnx -nologo -v:q

export MONO_REGISTRY_PATH="$(mktemp -d)" MONO_IOMAP=all LANG=en_US.UTF-8
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
results="$(mktemp)"
status=0
xvfb-run -a mono "$runner" out/WindowsSyranexInstaller.Tests.exe -parallel none -noshadow -xml "$results" "$@" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status

#!/usr/bin/env bash
# Builds every project of the solution and runs every test project under tests/:
# net10.0 ones with `dotnet test`, net48 ones under Mono with xunit.console.exe.
set -euo pipefail
cd "$(dirname "$0")"
source .ci/services
export MONO_IOMAP=all
export PYENV_VERSION=system  # where pyenv shims python3: Debian's, which has python3-docx
dotnet build All.slnx -nologo -v q -clp:ErrorsOnly
# the notification stand-in's socket.io (package-lock.json), when not installed yet
[ -d stubs/NotificationServer/node_modules ] || npm ci --prefix stubs/NotificationServer --silent
failed=0
for proj in tests/*/*.csproj; do
  name=$(basename "$proj" .csproj)
  if grep -q '<TargetFramework>net48<' "$proj"; then
    runner=$(ls ~/.nuget/packages/xunit.runner.console/*/tools/net48/xunit.console.exe | tail -1)
    dll=$(dirname "$proj")/bin/Debug/net48/$name.dll
    echo "== $name (mono)"; xvfb-run -a mono "$runner" "$dll" -noshadow || failed=1
  else
    echo "== $name"
    # a test project left out of All.slnx is not built: that is a failure, not an empty run
    [ -f "$(dirname "$proj")/bin/Debug/net10.0/$name.dll" ] || { echo "$name is not built"; failed=1; continue; }
    dotnet test "$proj" --no-build -nologo -v q || failed=1
  fi
done
exit $failed

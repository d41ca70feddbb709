#!/usr/bin/env bash
# Builds every project; "./build.sh test" then runs the tests under Mono, "./build.sh example" starts the example.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || [ ! -d /usr/lib/mono/4.5/Facades ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-runtime mono-devel >/dev/null
fi

case "${1:-test}" in
    test)
        dotnet build tests/Tests.csproj -c Release -nologo -v q
        packages="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
        mono "${packages%/}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
            tests/bin/Release/net48/Nano3DriveV1DeviceServices.Tests.dll -noshadow
        ;;
    example)
        dotnet build example/Example.csproj -c Release -nologo -v q >/tmp/example-build.log || { cat /tmp/example-build.log; exit 1; }
        exec mono example/bin/Release/net48/Example.exe
        ;;
esac

#!/usr/bin/env bash
# Builds and starts the video chat service with its stand-ins from stubs/: the configuration
# provider (pointing the service at the OpenVidu stand-in) and the OpenVidu server in the
# background, the service in the foreground until Ctrl+C; the stand-ins stop with it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Backend.slnx -nologo -v q
mono stubs/ConfigProvider/bin/Debug/net48/ConfigProvider.exe OpenVidu:OpenViduServerUrl=http://localhost:4443 &
config=$!
mono stubs/OpenVidu/bin/Debug/net48/OpenVidu.exe '<openvidu-secret>' &
openvidu=$!
trap 'kill $config $openvidu' EXIT
until (exec 3<>/dev/tcp/localhost/39001) 2>/dev/null; do sleep 0.2; done
mono Jalreren.Budgie.Service/bin/Debug/net48/Jalreren.Budgie.Service.exe

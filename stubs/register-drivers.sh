#!/bin/sh
# Stand-in for the scanner drivers' installers: registers the devices in Mono's file registry
# (under $MONO_REGISTRY_PATH) as the installers would, so the devices are detected. The drivers
# themselves are the stand-ins stubs/Quaroro*Api.c, which the build places beside the devices.
set -e
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH first}"
for service in rdmsimdrvs ustp2; do
    dir="$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset/services/$service/enum"
    mkdir -p "$dir"
    echo '<values><value name="Count" type="int">1</value></values>' > "$dir/values.xml"
done

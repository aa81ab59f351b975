#!/bin/sh
# Stand-in for Visual Studio 2010's MSTest.exe, which cannot run here. It runs no tests: it checks
# that the /TestContainer: file exists and is a .NET assembly (begins with "MZ"), then prints the
# container and the /Category: filter it was asked to run.
container=
category=
for arg in "$@"; do
    case "$arg" in
        /TestContainer:*) container=${arg#/TestContainer:} ;;
        /Category:*) category=${arg#/Category:} ;;
    esac
done

if [ ! -f "$container" ]; then
    echo "MSTest: test container not found: $container" >&2
    exit 1
fi

if [ "$(head -c 2 "$container")" != "MZ" ]; then
    echo "MSTest: not a .NET assembly: $container" >&2
    exit 1
fi

echo "Test container: $container"
echo "Category: $category"

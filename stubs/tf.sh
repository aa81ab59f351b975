#!/bin/sh
# Stand-in for TF.exe, whose Team Foundation server cannot be had here. It works on the local
# workspace folder alone: "checkout|add|delete <itemspec> [/recursive]". checkout makes the item
# writable, add checks that the item exists, delete removes it; /recursive reaches what a folder
# holds.
command=$1
item=$2
recursive=
if [ "$3" = "/recursive" ]; then
    recursive=-R
fi

case "$command" in
    checkout|add|delete) ;;
    *)
        echo "TF: unknown command: $command" >&2
        exit 1
        ;;
esac

if [ ! -e "$item" ]; then
    echo "TF: item not found: $item" >&2
    exit 1
fi

case "$command" in
    checkout) chmod $recursive u+w "$item" ;;
    delete) rm $recursive "$item" ;;
esac

#!/usr/bin/env bash
# Stand-in for the board (an Arduino or ESP32 running the line protocol): a UDP board that echoes
# each line on 127.0.0.1:4210, and a virtual serial port (a pty pair). Prints what the board
# receives until Ctrl-C. COM and BOARD set the two ends' paths.
set -u
here=$(cd "$(dirname "$0")" && pwd)
com=${COM:-/tmp/penguino-com}
board=${BOARD:-/tmp/penguino-board}

[ -f "$here/modemlines.so" ] || gcc -shared -fPIC -o "$here/modemlines.so" "$here/modemlines.c" -ldl
trap 'kill 0' EXIT

# UDP: each datagram is printed and sent back to its sender.
socat UDP4-RECVFROM:4210,bind=127.0.0.1,fork SYSTEM:'tee /dev/stderr' 2> >(sed -u 's/^/udp: /') &

# Serial: the canvas opens $com; the board's end is $board, where a line can also be written back.
socat PTY,link="$com",raw,echo=0 PTY,link="$board",raw,echo=0 &
sleep 1
echo "UDP board on 127.0.0.1:4210"
echo "serial board: COM is $com, the board's end is $board"
echo "start the canvas for serial with: LD_PRELOAD=$here/modemlines.so"
sed -u 's/^/serial: /' < "$board" &
wait

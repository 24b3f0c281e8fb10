#!/bin/bash
# Starts the stand-ins, exposes the printer stand-in as the serial port /dev/ttyRT<pid> and as the USB
# printer node /dev/usb/lp0, exports where they are, runs the command given, then ends all it started.
#   stubs/run-with-standins.sh dotnet test UtilityRT.sln
# Exports: RT_PRINTER_HOST, RT_PRINTER_PORT (printer stand-in, TCP), RT_SERIAL (serial port name),
#          RT_USB (the USB printer's label, its serial number), RT_USB_DEVICE (its device node),
#          RT_AGENCY_PORT, RT_AGENCY_URL, RT_AGENCY_SANDBOX_URL (tax agency replacement, HTTP base URL),
#          RT_MAKER_PORT, RT_MAKER_URL, RT_MAKER_TEST_URL (maker's remote-control server stand-in, HTTP base URL).
# Needs root (mount namespace), socat, python3.
set -u
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export TMPD=$(mktemp -d)
PIDS=()
MADE_DEV_USB=0

cleanup() {
  for ((i=${#PIDS[@]}-1; i>=0; i--)); do kill "${PIDS[i]}" 2>/dev/null; done
  for p in "${PIDS[@]}"; do wait "$p" 2>/dev/null; done
  [ "$MADE_DEV_USB" = 1 ] && rmdir /dev/usb 2>/dev/null
  rm -rf "$TMPD"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])'; }

wait_for() {  # wait_for NAME TEST...: up to 60 s
  local name=$1; shift
  for _ in $(seq 600); do "$@" 2>/dev/null && return 0; sleep 0.1; done
  echo "run-with-standins: $name did not come up" >&2; exit 1
}
port_listens() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# start_standin NAME PROJECT ENVVAR: builds stubs/PROJECT, runs it on a free port of 127.0.0.1
# (the port is its first argument) and exports ENVVAR=port once the port listens.
start_standin() {
  local name=$1 proj=$2 var=$3 port
  port=$(free_port)
  dotnet build -nologo -v q "$ROOT/stubs/$proj" >"$TMPD/$name.build" 2>&1 || { cat "$TMPD/$name.build"; exit 1; }
  dotnet "$ROOT/stubs/$proj/bin/Debug/net10.0/$proj.dll" "$port" >"$TMPD/$name.log" 2>&1 &
  PIDS+=($!)
  wait_for "$name" port_listens "$port"
  export "$var=$port"
}

# pty_to_printer LINK: a terminal at LINK whose far end is the printer stand-in; a holder keeps it
# open so that closing and reopening it works.
pty_to_printer() {
  socat "pty,raw,echo=0,link=$1" "tcp:127.0.0.1:$RT_PRINTER_PORT" &
  PIDS+=($!)
  wait_for "$1" test -e "$1"
  sleep infinity 3<"$1" &
  PIDS+=($!)
}

# UtilityRTLib's data folder (database, log) for the run, removed at the end
export UTILITYRT_DATA_FILES="$TMPD/data"

start_standin printer PrinterStandIn RT_PRINTER_PORT
export RT_PRINTER_HOST=127.0.0.1
start_standin agency AgencyStandIn RT_AGENCY_PORT
export RT_AGENCY_URL=http://127.0.0.1:$RT_AGENCY_PORT/ RT_AGENCY_SANDBOX_URL=http://127.0.0.1:$RT_AGENCY_PORT/
start_standin maker MakerServerStandIn RT_MAKER_PORT
export RT_MAKER_URL=http://127.0.0.1:$RT_MAKER_PORT/ RT_MAKER_TEST_URL=http://127.0.0.1:$RT_MAKER_PORT/

# A name of this run's own, so that runs side by side do not share the terminal
export RT_TTY=ttyRT$$
pty_to_printer /dev/$RT_TTY
export RT_SERIAL=/dev/$RT_TTY
pty_to_printer "$TMPD/lp0"
export RT_USB=RTSTANDIN0001 RT_USB_DEVICE=/dev/usb/lp0
[ -d /dev/usb ] || { mkdir /dev/usb && MADE_DEV_USB=1; }

# In a mount namespace of its own: /sys/class as a tmpfs holding the real class folders again
# (bound) except tty, where only this run's terminal is listed, and usbmisc, where only lp0 (the stand-in) is,
# laid out as the kernel does;
# /dev/usb as a tmpfs holding lp0.
unshare -m bash -c '
  set -e
  mkdir "$TMPD/class" && mount --bind /sys/class "$TMPD/class"
  mount -t tmpfs none /sys/class
  for d in "$TMPD"/class/*; do
    n=${d##*/}
    [ "$n" = tty ] || [ "$n" = usbmisc ] || { mkdir "/sys/class/$n"; mount --bind "$d" "/sys/class/$n"; }
  done
  mkdir -p /sys/class/tty/$RT_TTY/device/tty /sys/class/usbmisc
  # as the kernel lays it out: lp0 a link into the USB interface folder, its device link pointing
  # back at that interface, the attributes in the USB device folder above it
  usb="$TMPD/usb/1-1"
  mkdir -p "$usb/1-1:1.0/usbmisc/lp0"
  ln -s "$usb/1-1:1.0/usbmisc/lp0" /sys/class/usbmisc/lp0
  ln -s ../../../1-1:1.0 "$usb/1-1:1.0/usbmisc/lp0/device"
  echo 0000 >"$usb/idVendor"
  echo 0000 >"$usb/idProduct"
  echo "$RT_USB" >"$usb/serial"
  mount -t tmpfs none /dev/usb
  ln -s "$(readlink -f "$TMPD/lp0")" /dev/usb/lp0
  exec "$@"' bash "$@"

#!/usr/bin/env bash
# The test command, run as root: installs and starts the hosts that the tests and the examples talk
# to (OpenSSH's server on port 22, a second one that offers only diffie-hellman-group14-sha1 and
# ssh-dss, and Xvfb on display :0), makes the account of App.config, then builds and tests.
set -e
here=$(cd "$(dirname "$0")" && pwd)
state=/var/tmp/eunomia-hosts
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$here/App.config"; }
user=$(setting userName)

apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server xvfb xauth x11-utils >/dev/null

id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
echo "$user:$(setting password)" | chpasswd

mkdir -p /run/sshd "$state"
for pidfile in "$state"/*.pid; do
	[ -f "$pidfile" ] || continue
	pid=$(cat "$pidfile")
	kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
	rm -f "$pidfile"
done
rm -f "$state"/key_*
ssh-keygen -q -t rsa -N '' -f "$state/key_rsa"
ssh-keygen -q -t dsa -N '' -f "$state/key_dsa"
sshd="/usr/sbin/sshd -f $here/sshd_config -h $state/key_rsa -h $state/key_dsa"
$sshd -o PidFile="$state/sshd.pid"
$sshd -p "$(setting secondHostPort)" -o PidFile="$state/second.pid" \
	-o KexAlgorithms=diffie-hellman-group14-sha1 -o HostKeyAlgorithms=ssh-dss
Xvfb :0 -listen tcp -ac >/dev/null 2>&1 &
echo $! > "$state/xvfb.pid"

cd "$here/.."
dotnet build Eunomia.SSH2.slnx
dotnet test Eunomia.SSH2.slnx --no-build

#!/usr/bin/env bash
# Builds every project, starts the servers the tests talk to, and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build VelveTia.sln -c Release -nologo -v q

# servers the tests talk to, on 127.0.0.1
redis-cli -p 6379 ping > /dev/null 2>&1 || redis-server --port 6379 --dir /tmp --daemonize yes > /dev/null
pgrep -x memcached > /dev/null || memcached -u root -d -l 127.0.0.1 -p 11211
if ! mysqladmin ping > /dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --user=mysql > /dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping > /dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS velvetia; CREATE USER IF NOT EXISTS 'velvetia'@'127.0.0.1' IDENTIFIED BY 'velvetia'; GRANT ALL ON velvetia.* TO 'velvetia'@'127.0.0.1';"
if ! rabbitmqctl status > /dev/null 2>&1; then
  rabbitmq-server -detached > /dev/null 2>&1
  for i in $(seq 1 60); do rabbitmqctl status > /dev/null 2>&1 && break; sleep 2; done
fi
# SMTP on port 25: aiosmtpd writes each mail under $VELVETIA_MAILDIR/new. It offers STARTTLS with a
# self-signed certificate made here ($VELVETIA_SMTP_CERT) and, after it, AUTH for the login
# user/password; mail without either is taken too. Mono's TLS client offers only signature
# algorithms that Debian's OpenSSL refuses at its default security level, so this server alone
# runs with level 0.
export VELVETIA_MAILDIR=/tmp/velvetia-mail-$$
export VELVETIA_SMTP_CERT=/tmp/velvetia-smtp.crt
[ -f "$VELVETIA_SMTP_CERT" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -keyout /tmp/velvetia-smtp.key -out "$VELVETIA_SMTP_CERT" 2> /dev/null
printf 'openssl_conf = c\n[c]\nssl_conf = s\n[s]\nsystem_default = d\n[d]\nMinProtocol = TLSv1\nCipherString = DEFAULT@SECLEVEL=0\n' > /tmp/velvetia-openssl.cnf
smtp='
import ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(sys.argv[2], "/tmp/velvetia-smtp.key")
login = lambda server, session, envelope, mechanism, data: AuthResult(success=(data.login, data.password) == (b"user", b"password"))
Controller(Mailbox(sys.argv[1]), hostname="127.0.0.1", port=25, tls_context=tls, require_starttls=False, authenticator=login).start()
while True: time.sleep(3600)
'
[ -f /tmp/velvetia-smtp.pid ] && kill "$(cat /tmp/velvetia-smtp.pid)" 2> /dev/null && sleep 1 || true
(OPENSSL_CONF=/tmp/velvetia-openssl.cnf /usr/bin/python3 -c "$smtp" "$VELVETIA_MAILDIR" "$VELVETIA_SMTP_CERT" > /tmp/velvetia-smtp.log 2>&1 & echo $! > /tmp/velvetia-smtp.pid)
for i in $(seq 1 30); do [ -d "$VELVETIA_MAILDIR/new" ] && break; sleep 1; done

# FTP on port 2121 with the login velvetia/velvetia
mkdir -p /tmp/velvetia-ftp
pgrep -f "pyftpdlib -i 127.0.0.1 -p 2121" > /dev/null || (/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d /tmp/velvetia-ftp -u velvetia -P velvetia > /dev/null 2>&1 &)
for i in $(seq 1 30); do (echo > /dev/tcp/127.0.0.1/2121) 2> /dev/null && break; sleep 1; done

# a display for WinForms
pgrep -x Xvfb > /dev/null || (Xvfb :99 > /dev/null 2>&1 &)
export DISPLAY=:99

# the Windows API stand-ins (kernel32, user32, rpcrt4) that Mono loads for the DllImport calls
bash stubs/native/build.sh
export LD_LIBRARY_PATH="$PWD/stubs/native/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

# Windows event log and MSMQ: Mono's file-backed event log and its RabbitMQ messaging provider
export MONO_EVENTLOG_TYPE=local:/tmp/velvetia-eventlog
export MONO_MESSAGING_PROVIDER=rabbitmq

export MONO_IOMAP=all

# the web example with the test pages of tests/web-pages, on http://127.0.0.1:8080/
export VELVETIA_SITE=/tmp/velvetia-site
rm -rf "$VELVETIA_SITE" && mkdir -p "$VELVETIA_SITE"
cp examples/web/web.config examples/web/Global.asax examples/web/Default.aspx tests/web-pages/* "$VELVETIA_SITE/"
bash examples/web/run.sh "$VELVETIA_SITE"

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Release/net48
set +e
mono "$runner" VelveTia.Tests.dll -parallel none | tee /tmp/velvetia-xunit.log
rc=${PIPESTATUS[0]}
set -e
grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' /tmp/velvetia-xunit.log | tail -1 |
  awk -F'[:,] *' '{ printf "%d passed, %d failed, %d skipped\n", $2 - $4 - $6 - $8, $4 + $6, $8 }'
exit $rc

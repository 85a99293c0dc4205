#!/usr/bin/env bash
# Publishes MFServiceUpdater to a temporary folder and runs it there, as deployed, with stubs/ first on PATH.
cd "$(dirname "$0")/.."
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
dotnet publish -o "$tmp/app" src/Others/serviceUpdater/src/MFServiceUpdater/MFServiceUpdater >/dev/null || exit 1
export PATH="$PWD/stubs:$PATH" LC_ALL=C
pass=0 fail=0 d=$tmp/run
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
fresh() { rm -rf "$d"; cp -r "$tmp/app" "$d"; }
run() { out=$("$d/MFServiceUpdater"); }

fresh; run
check "no Updates folder" '[ "$out" = "Dir does not exists" ]'

fresh; mkdir "$d/Updates"; run
check "empty Updates: count 0, no stop, start asked" \
  '[ "$(sort <<<"$out")" = "$(printf "0\nDir exists\nSleeping\nUpdate Finished\nUpdating\nsc start MFService")" ]'

fresh; mkdir -p "$d/Updates" "$d/locked.dll"; echo old > "$d/a.txt"
echo new > "$d/Updates/a.txt"; echo added > "$d/Updates/b.txt"; echo x > "$d/Updates/locked.dll"; run
check "files: count, stop before start, finished" \
  '[ "$(grep -x -e "Dir exists" -e 3 -e "sc st.* MFService" <<<"$out")" = "$(printf "Dir exists\n3\nsc stop MFService\nsc start MFService")" ] && grep -qx "Update Finished" <<<"$out"'
check "files: failed copy reported, the others land" \
  'grep -q "Exception.*locked.dll" <<<"$out" && [ "$(cat "$d/a.txt" "$d/b.txt")" = "$(printf "new\nadded")" ]'

# A service that takes 8 s to stop: STOP_PENDING until then.
mkdir "$tmp/slow"; printf '%s\n' '#!/bin/sh' 'case $3 in stop) sleep 2; echo STOP_PENDING > "$0.state"' \
  '(sleep 6; echo stopped; echo STOPPED > "$0.state") & ;; query) cat "$0.state" ;; esac' > "$tmp/slow/cmd.exe"
chmod +x "$tmp/slow/cmd.exe"; fresh; mkdir "$d/Updates"; echo new > "$d/Updates/a.txt"; PATH="$tmp/slow:$PATH" run
check "slow stop: copies only once the service has stopped" '[ "$(grep -x -e stopped -e Updating <<<"$out")" = "$(printf "stopped\nUpdating")" ]'

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]

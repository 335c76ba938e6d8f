#!/usr/bin/env bash
# Stand-in for the GALLAVO update server. Serves, over HTTP on 127.0.0.1:PORT (80 by default), until stopped:
#   update.sha1            the update file: a "#SelfUpdate" line per file of SELF_DIR, the torrent URL, the game's files
#   FILE/0xSHA1            each file of SELF_DIR, where the self updaters download it from
#   ncsi.txt               "Microsoft NCSI", the answer of the internet probe
#   GALLAVO.torrent        the game GAME_DIR (optional), tracked by an opentracker on TRACKER_PORT and seeded by aria2c
# Usage: SELF_DIR=build [GAME_DIR=build/GALLAVO] [PORT=80] [TRACKER_PORT=6969] [SEED_PORT=6881] serve.sh
set -euo pipefail
SELF_DIR=$(cd "${SELF_DIR:?SELF_DIR is the folder of the updater files}" && pwd)
PORT=${PORT:-80}
TRACKER_PORT=${TRACKER_PORT:-6969}
SEED_PORT=${SEED_PORT:-6881}
HOST=127.0.0.1
[ "$PORT" = 80 ] || HOST=127.0.0.1:$PORT
WEB=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$WEB"' EXIT
trap 'exit 0' INT TERM

printf 'Microsoft NCSI' > "$WEB/ncsi.txt"
{
  echo "#SelfUpdate"
  for file in "$SELF_DIR"/*; do
    [ -f "$file" ] || continue
    name=$(basename "$file")
    sha1=$(sha1sum "$file" | cut -d' ' -f1)
    echo "$sha1 *$name"
    mkdir -p "$WEB/$name"
    cp "$file" "$WEB/$name/0x${sha1^^}"
  done
  echo "/*Section*/"
  if [ -n "${GAME_DIR:-}" ]; then
    GAME_DIR=$(cd "$GAME_DIR" && pwd)
    mkdir -p "$WEB/tracker" "$WEB/seed"
    ln -s "$GAME_DIR" "$WEB/seed/GALLAVO"
    mktorrent -n GALLAVO -a "http://127.0.0.1:$TRACKER_PORT/announce" -o "$WEB/GALLAVO.torrent" "$GAME_DIR" >/dev/null
    aria2c -S "$WEB/GALLAVO.torrent" | sed -n 's/^Info Hash: //p' > "$WEB/tracker/whitelist"
    opentracker -i 127.0.0.1 -p "$TRACKER_PORT" -P "$TRACKER_PORT" -d "$WEB/tracker" -w whitelist >/dev/null 2>&1 &
    aria2c --dir="$WEB/seed" --seed-ratio=0.0 --check-integrity=true --listen-port="$SEED_PORT" --enable-dht=false \
      --quiet=true "$WEB/GALLAVO.torrent" &
    echo "http://$HOST/GALLAVO.torrent"
    echo "/*Section*/"
    echo "#HASHFILES=$(find "$GAME_DIR" -type f | wc -l)"
    (cd "$GAME_DIR" && find . -type f | sort | while read -r file; do
      echo "$(sha1sum "$file" | cut -d' ' -f1) *../GALLAVO/${file#./}"
    done)
  else
    echo "/*Section*/"
    echo "#HASHFILES=0"
  fi
} > "$WEB/update.sha1"

echo "serving $WEB on http://$HOST/"
python3 -m http.server "$PORT" --bind 127.0.0.1 --directory "$WEB" &
wait

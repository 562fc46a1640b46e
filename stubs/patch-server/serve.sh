#!/bin/sh
# Stand-in for the game's patch server: static files under www/, served on 127.0.0.1:8000 by
# python3's http.server. At start it packs the game client stand-in (game_client/) into the
# archive that app_game/setting.txt names; python3's zipfile keeps its run bit.
set -e
cd "$(dirname "$0")"
rm -f www/patch/window/app_game/game_client.zip
(cd game_client && python3 -m zipfile -c ../www/patch/window/app_game/game_client.zip ChibiPlanet.exe)
exec python3 -m http.server 8000 --bind 127.0.0.1 --directory www

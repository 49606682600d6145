#!/usr/bin/env python3
"""Stand-in for the Steam Web API (api.steampowered.com) and its avatar host (avatars.steamstatic.com).

Answers ISteamUser/GetPlayerSummaries/v0002/?key=...&format=XML&steamids=a,b,... with
response/players/player elements (steamid, personaname, profileurl, avatarfull) for the asked ids
found in players.tsv, in the order asked; unknown ids are left out, as the real service does.
Serves each avatarfull URL (http://avatars.steamstatic.com/<steamid>_full.png) as a PNG of the
player's avatar size, made at run time. It is reached as an HTTP proxy (http_proxy=http://127.0.0.1:<port>),
so it takes absolute-URI requests as well as plain paths.

Usage: python3 steamwebapi.py [port]   (port also from STEAM_WEB_API_PORT; 0 picks a free one)
Prints "listening on 127.0.0.1:<port>" once it is ready.
"""
import os, struct, sys, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.etree import ElementTree

AVATAR_URL = "http://avatars.steamstatic.com/{}_full.png"


def load_players():
    players = {}
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "players.tsv"), encoding="utf-8") as f:
        for line in f:
            if line.startswith("#") or not line.strip():
                continue
            steamid, name, url, size = (line.rstrip("\n").split("\t") + [""] * 4)[:4]
            players[steamid] = (name, url, int(size) if size else None)
    return players


def png(size, seed):
    """A size x size RGB PNG: a colour from the seed, with a lighter diagonal."""
    colour = bytes(((seed >> shift) & 0xFF for shift in (0, 8, 16)))
    rows = b"".join(b"\0" + b"".join(b"\xff\xff\xff" if x == y else colour for x in range(size)) for y in range(size))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

    header = struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        if url.path.rstrip("/").endswith("/ISteamUser/GetPlayerSummaries/v0002"):
            if query.get("format", [""])[0].lower() != "xml":
                return self.answer(400, "text/plain", b"only format=XML is served here")
            self.answer(200, "text/xml; charset=utf-8", self.summaries(query.get("steamids", [""])[0].split(",")))
        elif url.path.endswith("_full.png"):
            steamid = url.path.rsplit("/", 1)[-1][:-len("_full.png")]
            player = self.server.players.get(steamid)
            if player is None or player[2] is None:
                return self.answer(404, "text/plain", b"no such avatar")
            self.answer(200, "image/png", png(player[2], int(steamid)))
        else:
            self.answer(404, "text/plain", b"not served by this stand-in")

    def summaries(self, steamids):
        response = ElementTree.Element("response")
        players = ElementTree.SubElement(response, "players")
        for steamid in steamids:
            if steamid not in self.server.players:
                continue
            name, url, size = self.server.players[steamid]
            player = ElementTree.SubElement(players, "player")
            ElementTree.SubElement(player, "steamid").text = steamid
            for tag, value in (("personaname", name), ("profileurl", url), ("avatarfull", size and AVATAR_URL.format(steamid))):
                if value:
                    ElementTree.SubElement(player, tag).text = value
        return b'<?xml version="1.0" encoding="UTF-8"?>\n' + ElementTree.tostring(response, encoding="utf-8", xml_declaration=False)

    def answer(self, status, content_type, body):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("STEAM_WEB_API_PORT", "8080"))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.players = load_players()
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()

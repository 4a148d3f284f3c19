#!/usr/bin/env python3
"""Stand-in for the servers the app talks to, on 127.0.0.1 at the port given:
- the SDK's licence server (POST /auth/sdk), which refuses every AppKey/Secret;
- the game's server and static files: any other path is answered, for GET and POST alike, with the file
  of that path under the folder given (e.g. braroto/app/gamer/queryGameData.json, bundles, videos).
Usage: python3 stubs/server.py PORT FOLDER"""
import json, os, sys
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

REFUSAL = {"retCode": "403", "comment": "Licence refused: this stand-in licence server accepts no AppKey/Secret"}


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.path.split("?")[0] == "/auth/sdk":
            body = json.dumps(REFUSAL).encode()
            self.send_response(200)
            self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)
        else:
            self.do_GET()


if __name__ == "__main__":
    port, folder = int(sys.argv[1]), os.path.abspath(sys.argv[2])
    server = ThreadingHTTPServer(("127.0.0.1", port), lambda *a: Handler(*a, directory=folder))
    print("server stand-in on 127.0.0.1:%d serving %s" % (port, folder), flush=True)
    server.serve_forever()

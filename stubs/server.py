#!/usr/bin/env python3
"""Stand-in for the program's web service (shared/api.md), Python standard library only.

Users come from users.json beside this file. Each posted event is printed on standard output as a
JSON line with the user's email, and so is each app version. Address: server.py [PORT [HOST]], or
QUAVOTO_API_PORT and QUAVOTO_API_HOST; 127.0.0.1:8000 by default.
"""
import json, os, secrets, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "users.json")) as f:
    USERS = {user["email"]: user for user in json.load(f)}
TOKENS = {}    # token -> email
VERSIONS = {}  # email -> app version
EVENTS = []


def emit(record):
    print(json.dumps(record), flush=True)


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json"):
        data = (body if isinstance(body, str) else json.dumps(body)).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/api/get-api-domain":
            host, port = self.server.server_address[:2]
            self.answer(200, "http://%s:%d" % (host, port), "text/plain")
        else:
            self.answer(404, {"error": "not found"})

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"null")
        if self.path == "/api/login":
            user = USERS.get((body or {}).get("email"))
            if not user or user["password"] != body.get("password"):
                return self.answer(401, {"error": "Wrong email or password."})
            token = secrets.token_hex(16)
            TOKENS[token] = user["email"]
            return self.answer(200, {"token": token})

        auth = self.headers.get("Authorization", "")
        email = TOKENS.get(auth[len("Bearer "):]) if auth.startswith("Bearer ") else None
        if email is None:
            return self.answer(401, {"error": "Unauthenticated."})
        user = USERS[email]
        if self.path == "/api/details":
            self.answer(200, {"name": user["name"], "email": email})
        elif self.path == "/api/get-user-domain":
            self.answer(200, {"domain": user["subdomain"]})
        elif self.path == "/api/update-user-app-version":
            VERSIONS[email] = body["app_version"]
            emit({"email": email, "app_version": VERSIONS[email]})
            self.answer(200, {"success": True})
        elif self.path == "/api/add-multiple-activities":
            for event in body:
                EVENTS.append(dict(event, email=email))
                emit(EVENTS[-1])
            self.answer(200, {"saved": len(body)})
        else:
            self.answer(404, {"error": "not found"})

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("QUAVOTO_API_PORT", 8000))
    host = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("QUAVOTO_API_HOST", "127.0.0.1")
    ThreadingHTTPServer((host, port), Handler).serve_forever()

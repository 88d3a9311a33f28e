"""Stand-in for the game's web API, covering the launcher's account sign-in
(POST /user/auth) and token check (POST /user/verify).

It listens on 127.0.0.1 on the port given on its command line, and reads and
writes a JSON data file of accounts: a list of objects with "login",
"password", "token" and an optional "code" (a two-factor code owed at sign-in).

Run it with:

    python3 stubs/api_server.py PORT ACCOUNTS.json

and point the launcher at it with the ApiUrl setting http://127.0.0.1:PORT/
"""

import json
import secrets
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

ACCOUNTS_FILE = ""
LOCK = threading.Lock()
FAILED = ("error", "failed")


def load_accounts():
    with open(ACCOUNTS_FILE, encoding="utf-8") as f:
        return json.load(f)


def save_accounts(accounts):
    with open(ACCOUNTS_FILE, "w", encoding="utf-8") as f:
        json.dump(accounts, f, indent=2)


def find_account(accounts, login):
    for account in accounts:
        if account["login"].lower() == login.lower():
            return account
    return None


def auth(form):
    with LOCK:
        accounts = load_accounts()
        account = find_account(accounts, form["userid"])
        if account is None or account["password"] != form["passwd"]:
            return FAILED
        owed = account.get("code", "")
        if owed and not form["code"]:
            return ("success", "FAIL-TWO-AUTH")
        if owed and form["code"] != owed:
            return FAILED
        account["token"] = secrets.token_hex(16)
        save_accounts(accounts)
        return ("success", "TOKEN=" + account["token"])


def verify(form):
    with LOCK:
        account = find_account(load_accounts(), form["login"])
    if account is None or account["token"] != form["token"]:
        return FAILED
    if form["saveToken"] == "Y":
        return ("success", "success")
    return ("success", "TOKEN=" + secrets.token_hex(16))


ROUTES = {"/user/auth": auth, "/user/verify": verify}
FIELDS = ("userid", "passwd", "code", "login", "token", "saveToken")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8")
        values = parse_qs(body, keep_blank_values=True)
        form = {name: values.get(name, [""])[0] for name in FIELDS}
        route = ROUTES.get(self.path)
        if route is None:
            self.answer(404, ("error", "unknown method"))
        else:
            self.answer(200, route(form))

    def answer(self, status, result):
        kind, message = result
        data = json.dumps({"type": kind, "message": message}).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    global ACCOUNTS_FILE
    port = int(sys.argv[1])
    ACCOUNTS_FILE = sys.argv[2]
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"listening on {port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

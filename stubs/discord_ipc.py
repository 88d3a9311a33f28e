"""Stand-in for the Discord desktop client's local IPC socket.

Listens on $XDG_RUNTIME_DIR/discord-ipc-0 (or /tmp/discord-ipc-0 when
XDG_RUNTIME_DIR is unset), answers the handshake with a READY dispatch and
prints each SET_ACTIVITY it receives.

Run:  XDG_RUNTIME_DIR=/some/dir python3 stubs/discord_ipc.py
and start the launcher with the same XDG_RUNTIME_DIR.
"""
import json
import os
import socket
import struct
import threading

HANDSHAKE, FRAME, CLOSE, PING, PONG = 0, 1, 2, 3, 4
READY = {
    "cmd": "DISPATCH", "evt": "READY", "nonce": None,
    "data": {
        "v": 1,
        "config": {"cdn_host": "cdn.discordapp.com", "api_endpoint": "//discord.com/api",
                   "environment": "production"},
        "user": {"id": "100000000000000001", "username": "stand-in", "discriminator": "0001",
                 "avatar": None, "bot": False, "flags": 0, "premium_type": 0},
    },
}
print_lock = threading.Lock()


def say(line):
    with print_lock:
        print(line, flush=True)


def recv_exact(conn, n):
    data = b""
    while len(data) < n:
        chunk = conn.recv(n - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def send(conn, op, payload):
    body = payload if isinstance(payload, bytes) else json.dumps(payload).encode("utf-8")
    conn.sendall(struct.pack("<II", op, len(body)) + body)


def serve(conn):
    while True:
        header = recv_exact(conn, 8)
        if header is None:
            return
        op, length = struct.unpack("<II", header)
        body = recv_exact(conn, length)
        if body is None or op == CLOSE:
            return
        if op == HANDSHAKE:
            send(conn, FRAME, READY)
        elif op == FRAME:
            msg = json.loads(body.decode("utf-8"))
            cmd, nonce = msg.get("cmd"), msg.get("nonce")
            data = None
            if cmd == "SET_ACTIVITY":
                data = (msg.get("args") or {}).get("activity")
                say("SET_ACTIVITY " + json.dumps(data, separators=(",", ":"), ensure_ascii=False))
            send(conn, FRAME, {"cmd": cmd, "data": data, "evt": None, "nonce": nonce})
        elif op == PING:
            send(conn, PONG, body)


def handle(conn):
    with conn:
        try:
            serve(conn)
        except (OSError, ValueError):
            pass
        say("closed")


def main():
    path = os.path.join(os.environ.get("XDG_RUNTIME_DIR") or "/tmp", "discord-ipc-0")
    if os.path.exists(path):
        os.remove(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen()
    say(f"listening on {path}")
    while True:
        conn, _ = server.accept()
        threading.Thread(target=handle, args=(conn,), daemon=True).start()


if __name__ == "__main__":
    main()

# Stand-in for the IOTM service: the TCP service that Tools.SendCommandToIOTM* talks to (IOTMPortPortNo).
# It logs each JSON action to $STUB_LOG_DIR/iotm.log, keeps the link state that linkNetwork /
# unlinkNetwork leave per device ID, and answers linkStateQuery with it.
import json, os, socket, socketserver, threading

LOG = os.path.join(os.environ["STUB_LOG_DIR"], "iotm.log")
linked = {}  # device ID -> linked?
lock = threading.Lock()


def read_all(sock):
    data = sock.recv(65536)
    sock.settimeout(0.3)
    try:
        while data:
            more = sock.recv(65536)
            if not more:
                break
            data += more
    except (socket.timeout, OSError):
        pass
    return data


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        text = read_all(self.request).decode("utf-8", "replace")
        if not text:
            return
        with lock, open(LOG, "a", encoding="utf-8") as f:
            f.write(text.replace("\r", "\\r").replace("\n", "\\n") + "\n")
        try:
            msg = json.loads(text)
        except ValueError:
            return
        action, data = msg.get("action"), msg.get("data")
        dev = data.get("ID") if isinstance(data, dict) else None
        with lock:
            if action in ("linkNetwork", "unlinkNetwork"):
                linked[dev] = action == "linkNetwork"
            elif action == "linkStateQuery":
                answer = {"success": True, "data": {"ID": dev, "linked": linked.get(dev, False)}}
                self.request.sendall(json.dumps(answer).encode("utf-8"))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    Server(("127.0.0.1", int(os.environ["IOTM_PORT"])), Handler).serve_forever()

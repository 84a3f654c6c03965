# Stand-in for the IOTM service: the TCP service that Tools.SendCommandToIOTM* talks to (IOTMPortPortNo).
# It logs each JSON action to $STUB_LOG_DIR/iotm.log, keeps the link state that linkNetwork /
# unlinkNetwork leave per device ID, and answers linkStateQuery with it.
import json, socketserver, threading
from tcp_stub import log, read_all, serve

linked = {}  # device ID -> linked?
lock = threading.Lock()



class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        text = read_all(self.request).decode("utf-8", "replace")
        if not text:
            return
        with lock:
            log("iotm", text)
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


if __name__ == "__main__":
    serve("IOTM_PORT", Handler)

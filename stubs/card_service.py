# Stand-in for the card service: the TCP service that Tools.SendCommandToService(GetResult) talks to
# (CardServicePort). It logs each text command to $STUB_LOG_DIR/card.log and answers "OK <command name>".
import os, socket, socketserver

LOG = os.path.join(os.environ["STUB_LOG_DIR"], "card.log")


def read_all(sock):
    """One command is one write; read it, then whatever follows within a short pause."""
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
        command = read_all(self.request).decode("utf-8", "replace")
        if not command:
            return
        with open(LOG, "a", encoding="utf-8") as f:
            f.write(command.replace("\\", "\\\\").replace("\r", "\\r").replace("\n", "\\n") + "\n")
        try:  # fire-and-forget callers have already closed their side
            self.request.sendall(("OK " + command.split("@", 1)[0]).encode("utf-8"))
        except OSError:
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    Server(("127.0.0.1", int(os.environ["CARD_SERVICE_PORT"])), Handler).serve_forever()

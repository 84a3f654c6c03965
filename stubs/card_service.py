# Stand-in for the card service: the TCP service that Tools.SendCommandToService(GetResult) talks to
# (CardServicePort). It logs each text command to $STUB_LOG_DIR/card.log and answers "OK <command name>".
import socketserver
from tcp_stub import log, read_all, serve


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        command = read_all(self.request).decode("utf-8", "replace")
        if not command:
            return
        log("card", command.replace("\\", "\\\\"))
        try:  # fire-and-forget callers have already closed their side
            self.request.sendall(("OK " + command.split("@", 1)[0]).encode("utf-8"))
        except OSError:
            pass


if __name__ == "__main__":
    serve("CARD_SERVICE_PORT", Handler)

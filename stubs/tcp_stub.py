# Shared pieces of the TCP stand-ins (card_service.py, iotm_service.py, device_socket_service.py):
# the threaded server on 127.0.0.1, reading one message, and logging it as one line.
import os, socket, socketserver


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def serve(port_variable, handler):
    Server(("127.0.0.1", int(os.environ[port_variable])), handler).serve_forever()


def read_all(sock):
    """One message is one write; read it, then whatever follows within a short pause."""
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


def log(name, line):
    """Appends one line to $STUB_LOG_DIR/<name>.log, its line breaks escaped."""
    with open(os.path.join(os.environ["STUB_LOG_DIR"], name + ".log"), "a", encoding="utf-8") as f:
        f.write(line.replace("\r", "\\r").replace("\n", "\\n") + "\n")

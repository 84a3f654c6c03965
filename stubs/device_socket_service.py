# Stand-in for the device socket service: the TCP service at CmdInit.WS_IP:WS_Port that takes the JSON
# commands of Cmd4Device.send, Cmd4EntryAccess.send, Cmd4Filetransfer.doSend and Cmd4FileReceiver.doReceive,
# and the "ARE YOU OK" probe of CmdInit.ConnectService. Answers "OK" to a well-formed command and an error
# text otherwise; logs "<answer>\t<message>" per message to $STUB_LOG_DIR/device_socket.log.
import json, os, socketserver
from tcp_stub import log, serve


def check(text):
    """The answer to one message: OK, or what is wrong with it."""
    if text == "ARE YOU OK":
        return "OK"
    try:
        cmd = json.loads(text)
    except ValueError as e:
        return "ERROR not JSON: %s" % e
    if not isinstance(cmd, dict) or not isinstance(cmd.get("Type"), str) or not cmd["Type"]:
        return "ERROR no Type"
    content = cmd.get("Content")
    if not isinstance(content, dict):
        return "ERROR no Content"
    if cmd["Type"] in ("FileSend", "FileReceive"):
        # ReaderID: machine type (3 digits), sub type (3), MAC (8), sub ID (3)
        reader = content.get("ReaderID", "")
        if len(reader) != 17 or not (reader[:6] + reader[14:]).isdigit():
            return "ERROR bad ReaderID"
        if not content.get("FileLocation"):
            return "ERROR no FileLocation"
        if cmd["Type"] == "FileSend" and not os.path.isfile(content["FileLocation"]):
            return "ERROR no such file"
    return "OK"


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        # A caller writes one message, then waits for the answer or closes: read until it parses or stops.
        data = b""
        self.request.settimeout(1)
        try:
            while True:
                more = self.request.recv(65536)
                if not more:
                    break
                data += more
                if check(data.decode("big5", "replace")) == "OK":
                    break
        except OSError:
            pass
        if not data:
            return
        text = data.decode("big5", "replace")  # the product host's Encoding.Default
        answer = check(text)
        log("device_socket", "%s\t%s" % (answer, text))
        try:  # callers that do not wait have already closed their side
            self.request.sendall(answer.encode("ascii"))
        except OSError:
            pass


if __name__ == "__main__":
    serve("DEVICE_SOCKET_PORT", Handler)

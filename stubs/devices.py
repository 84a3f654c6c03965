# Stand-in for the devices (door readers, IP-BOXes, displays) that the Cmd classes send UDP frames to at
# BroadcastIP 127.0.0.1. Logs each frame as "<port> <hex>" to $STUB_LOG_DIR/devices.log, and plays the device
# side of the file protocols, with $STUB_LOG_DIR/received/ as the device's file store:
# - Cmd4Filetransfer.send: A100 (41216) announces a file, A101 (41217) carries its packets, A102 (41218) asks
#   for the missing packet numbers, answered to port 45317; a complete file is written to the store.
# - Cmd4FileReceiver.receive: A110 (41232) asks for a file of the store by name, answered by the B100 header
#   to port 45312 and the B101 packets to 45313; A105 (41221) lists packets to send again.
# Packet numbers written to $STUB_LOG_DIR/devices.lose are lost once by the next transfer.
import os, selectors, socket, time

LOG_DIR = os.environ["STUB_LOG_DIR"]
STORE = os.path.join(LOG_DIR, "received")
LOSE = os.path.join(LOG_DIR, "devices.lose")
HOST = "127.0.0.1"
PORTS = [0xA320, 0xA200, 41729, 41488, 40960, 0xA100, 0xA101, 0xA102, 0xA105, 0xA110]
SIZE = 53  # data bytes per packet (READ_SIZE)

incoming = {}  # file number -> the file Cmd4Filetransfer sends
outgoing = {}  # file number -> the file Cmd4FileReceiver asks for
out = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)


def num(b):
    return int.from_bytes(b, "big")


def text(b):
    return b.split(b"\0", 1)[0].decode("cp950", "replace")


def take_lose():
    try:
        with open(LOSE) as f:
            lose = {int(n) for n in f.read().split()}
        os.remove(LOSE)
        return lose
    except OSError:
        return set()


def reply(req, cmd, port, body):
    """A 92-byte frame with the request's header, the given command and file number, and body from 33."""
    f = bytearray(92)
    f[0:33] = req[0:33]
    f[27:29] = cmd.to_bytes(2, "big")
    f[33:33 + len(body)] = body
    out.sendto(bytes(f), (HOST, port))


def send_packet(req, data, n):
    chunk = data[(n - 1) * SIZE:n * SIZE]
    reply(req, 0xB101, 45313, n.to_bytes(4, "big") + bytes([len(chunk)]) + chunk)
    time.sleep(0.002)


def handle(port, f):
    fileno = f[31:33]
    if port == 0xA100:
        incoming[fileno] = {"total": num(f[33:37]), "length": num(f[37:41]), "name": text(f[41:]),
                            "packets": {}, "lose": take_lose()}
    elif port == 0xA101 and fileno in incoming:
        t, n = incoming[fileno], num(f[33:37])
        if n not in t["lose"] and 1 <= n <= t["total"]:
            t["packets"][n] = f[38:38 + f[37]]
    elif port == 0xA102 and fileno in incoming:
        t = incoming[fileno]
        t["lose"] = set()
        missing = [n for n in range(1, t["total"] + 1) if n not in t["packets"]]
        if not missing:
            os.makedirs(STORE, exist_ok=True)
            with open(os.path.join(STORE, os.path.basename(t["name"])), "wb") as w:
                w.write(b"".join(t["packets"][n] for n in sorted(t["packets"]))[:t["length"]])
        for i in range(0, max(len(missing), 1), 14):
            part = missing[i:i + 14]
            reply(f, 0xA102, 45317, bytes([len(part)]) + b"".join(n.to_bytes(4, "big") for n in part))
    elif port == 0xA110:
        path = os.path.join(STORE, os.path.basename(text(f[33:])))
        if not os.path.isfile(path):
            return  # no such file on the device: no answer
        with open(path, "rb") as r:
            data = r.read()
        outgoing[fileno] = data
        total = (len(data) + SIZE - 1) // SIZE
        reply(f, 0xB100, 45312, total.to_bytes(4, "big") + len(data).to_bytes(4, "big"))
        lose = take_lose()
        for n in range(1, total + 1):
            if n not in lose:
                send_packet(f, data, n)
    elif port == 0xA105 and fileno in outgoing:
        for i in range(f[33]):
            send_packet(f, outgoing[fileno], num(f[34 + 4 * i:38 + 4 * i]))


def main():
    os.makedirs(LOG_DIR, exist_ok=True)
    sel = selectors.DefaultSelector()
    for port in PORTS:
        s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        s.bind((HOST, port))
        sel.register(s, selectors.EVENT_READ, port)
    last = {}  # port -> (frame, time): the Cmd classes send most frames twice; act on the first
    while True:
        for key, _ in sel.select():
            port, f = key.data, key.fileobj.recvfrom(2048)[0]
            with open(os.path.join(LOG_DIR, "devices.log"), "a") as log:
                log.write("%d %s\n" % (port, f.hex().upper()))
            if last.get(port, (None, 0))[0] == f and time.time() - last[port][1] < 1:
                continue
            last[port] = (f, time.time())
            if len(f) >= 38:
                handle(port, f)


if __name__ == "__main__":
    main()

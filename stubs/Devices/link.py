"""Shared by the device stand-ins in this folder: the line between a stand-in and the till.

A stand-in takes one argument: the device side of a socat pseudo-terminal pair (the till's
IO_RS232 or IO_USB opens the other side), or tcp:PORT to listen on 127.0.0.1:PORT for the till's
IO_TCP (tcp:0 takes a free port). Once the line is open it prints "ready" (and the port) on its
standard output; what it does after that it also prints there, one line per event."""
import os
import socket
import sys
import threading


class Link:
    def __init__(self, where):
        self.client = None
        if where.startswith("tcp:"):
            self.server = socket.socket()
            self.server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
            self.server.bind(("127.0.0.1", int(where[4:])))
            self.server.listen(1)
            say("ready", self.server.getsockname()[1])
        else:
            self.fd = os.open(where, os.O_RDWR | os.O_NOCTTY)
            say("ready")

    def read(self):
        """The next bytes from the till; a TCP client that went away is replaced by the next."""
        if not hasattr(self, "server"):
            return os.read(self.fd, 4096)
        while True:
            if self.client is None:
                self.client, _ = self.server.accept()
            data = self.client.recv(4096)
            if data:
                return data
            self.client.close()
            self.client = None

    def write(self, data):
        if hasattr(self, "server"):
            if self.client is not None:
                self.client.sendall(data)
        else:
            os.write(self.fd, data)


def say(*words):
    print(*words, flush=True)


def run(handle_bytes, handle_line=None):
    """Feeds each chunk from the till to handle_bytes(link, data) and, on a second thread, each
    line typed on standard input (what the person at the device does) to handle_line(link, line)."""
    link = Link(sys.argv[1])
    if handle_line:
        def typed():
            for line in sys.stdin:
                handle_line(link, line.strip())
        threading.Thread(target=typed, daemon=True).start()
    while True:
        handle_bytes(link, link.read())

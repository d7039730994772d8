"""Stands in for an ESC/POS receipt printer with a cash drawer on its kick connector, and so also
for a stand-alone ESC/POS cash drawer. It prints each text line it prints as "| text", a cut as
"cut", a raster image or barcode as "image"/"barcode <code>", a drawer kick (ESC p) as "drawer
open"; it answers the status request DLE EOT 1 with the drawer sensor (bit 2 low: open). Typing
"close" on its standard input closes the drawer.

    python3 stubs/Devices/printer.py /tmp/dev0     (or tcp:PORT)"""
import link

# Commands with a fixed number of argument bytes after their two command bytes.
FIXED = {b"\x1b@": 0, b"\x1bt": 1, b"\x1bM": 1, b"\x1ba": 1, b"\x1bE": 1, b"\x1b-": 1, b"\x1br": 1,
         b"\x1bd": 1, b"\x1bp": 3, b"\x1d!": 1, b"\x1dB": 1, b"\x1dH": 1, b"\x1dh": 1, b"\x1dw": 1,
         b"\x10\x04": 1}
pending = b""
text = b""
drawer_open = False


def command_length(data):
    """The length of the command at the start of data, or None while it is incomplete."""
    head = data[:2]
    if head in FIXED:
        return 2 + FIXED[head] if len(data) >= 2 + FIXED[head] else None
    if head == b"\x1dV":
        if len(data) < 3:
            return None
        return 4 if data[2] in (65, 66) else 3
    if head == b"\x1dk":
        if len(data) < 4:
            return None
        return 4 + data[3] if len(data) >= 4 + data[3] else None
    if head == b"\x1dv":
        if len(data) < 8:
            return None
        size = (data[4] + data[5] * 256) * (data[6] + data[7] * 256)
        return 8 + size if len(data) >= 8 + size else None
    return 2 if len(data) >= 2 else None


def received(line, data):
    global pending, text, drawer_open
    pending += data
    while pending:
        byte = pending[0]
        if byte in (0x1b, 0x1d, 0x10):
            length = command_length(pending)
            if length is None:
                return
            command, pending = pending[:length], pending[length:]
            if command[:2] == b"\x1bp":
                drawer_open = True
                link.say("drawer open")
            elif command[:2] == b"\x10\x04":
                line.write(bytes([0x12 if drawer_open else 0x16]))
            elif command[:2] == b"\x1dV":
                link.say("cut")
            elif command[:2] == b"\x1dk":
                link.say("barcode", command[4:].decode("cp858"))
            elif command[:2] == b"\x1dv":
                link.say("image")
            continue
        pending = pending[1:]
        if byte == 0x0a:
            link.say("|", text.decode("cp858"))
            text = b""
        elif byte >= 0x20:
            text += bytes([byte])


def typed(line, words):
    global drawer_open
    if words == "close" and drawer_open:
        drawer_open = False
        link.say("drawer closed")


link.run(received, typed)

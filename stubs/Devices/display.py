"""Stands in for a two-line customer (pole) display with the CD5220 command set: ESC @ and FF
clear it, ESC Q A / ESC Q B followed by text and CR write the upper / lower line. After each
change it prints the screen as [upper][lower].

    python3 stubs/Devices/display.py /tmp/dev0     (or tcp:PORT)"""
import link

WIDTH = 20
screen = [" " * WIDTH, " " * WIDTH]
pending = b""


def received(line, data):
    global pending
    pending += data
    while pending and pending != b"\x1b":
        if pending[:2] == b"\x1b@" or pending[:1] == b"\x0c":
            screen[:] = [" " * WIDTH, " " * WIDTH]
            pending = pending[2 if pending[0] == 0x1b else 1:]
        elif pending[:2] == b"\x1bQ":
            if b"\r" not in pending:
                return
            end = pending.index(b"\r")
            row = {b"A": 0, b"B": 1}.get(pending[2:3])
            if row is not None:
                screen[row] = pending[3:end].decode("ascii", "replace")[:WIDTH].ljust(WIDTH)
            pending = pending[end + 1:]
        else:
            pending = pending[1:]
            continue
        link.say("[%s][%s]" % tuple(screen))


link.run(received)

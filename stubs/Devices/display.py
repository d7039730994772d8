"""Stands in for a two-line customer (pole) display with the CD5220 command set: ESC @ and FF
clear it, ESC t n selects the code page (19: PC858, with the euro sign; otherwise PC437), ESC Q A /
ESC Q B followed by text and CR write the upper / lower line. After each change it prints the
screen as [upper][lower].

    python3 stubs/Devices/display.py /tmp/dev0     (or tcp:PORT)"""
import link

WIDTH = 20
screen = [" " * WIDTH, " " * WIDTH]
pending = b""
codepage = "cp437"


def received(line, data):
    global pending, codepage
    pending += data
    while pending and pending != b"\x1b":
        if pending[:2] == b"\x1b@" or pending[:1] == b"\x0c":
            screen[:] = [" " * WIDTH, " " * WIDTH]
            pending = pending[2 if pending[0] == 0x1b else 1:]
        elif pending[:2] == b"\x1bt":
            if len(pending) < 3:
                return
            codepage = "cp858" if pending[2] == 19 else "cp437"
            pending = pending[3:]
            continue
        elif pending[:2] == b"\x1bQ":
            if b"\r" not in pending:
                return
            end = pending.index(b"\r")
            row = {b"A": 0, b"B": 1}.get(pending[2:3])
            if row is not None:
                screen[row] = pending[3:end].decode(codepage)[:WIDTH].ljust(WIDTH)
            pending = pending[end + 1:]
        else:
            pending = pending[1:]
            continue
        link.say("[%s][%s]" % tuple(screen))


link.run(received)

"""Stands in for a Worldline payment terminal speaking the EasyCTEP frames of the till's EasyCTEP
driver on a serial line: a request is ESC, the request code (06 42 sale, 06 43 refund, 06 44
cancel), terminal id (8), transaction id (10 digits) and amount in cents (10 digits). A sale or
refund is approved, unless its amount ends in 13 cents: then it is refused with code 4206 (refused
by the card); for an amount ending in 14 cents no card is presented, so it waits for a cancel.
Approved: 06, the code in 4 bytes, terminal id, transaction id, then after each 1D the card brand, its identifier, the receipt and 00 (no signature). Refused: "!", the code in 4
bytes, terminal id and the 4-digit code; a cancel is answered with code 2629 (user cancellation).

    python3 stubs/Devices/easyctep.py /tmp/dev0"""
import time

import link

pending = b""


def received(line, data):
    global pending
    pending += data
    while pending:
        if pending[0] != 0x1b:
            pending = pending[1:]
            continue
        if len(pending) < 31:
            return
        request, pending = pending[:31], pending[31:]
        code, text = request[1:3], request[3:].decode("ascii")
        terminal, transaction, cents = text[:8], text[8:18], int(text[18:])
        header = b"\x00\x00" + code
        if code != b"\x06\x44" and cents % 100 == 14:
            link.say("waiting", cents)
            continue
        time.sleep(0.2)  # the card is presented
        if code == b"\x06\x44" or cents % 100 == 13:
            refusal = "2629" if code == b"\x06\x44" else "4206"
            link.say("refused", cents, refusal)
            line.write(b"!" + header + terminal.encode() + refusal.encode())
            continue
        kind = "SALE" if code == b"\x06\x42" else "REFUND"
        receipt = "%s EUR %d.%02d\nAPPROVED" % (kind, cents // 100, cents % 100)
        link.say("approved", kind, cents)
        line.write(b"\x06" + header + terminal.encode() + transaction.encode() + b"\x1d" +
                   b"\x1d".join([b"Bancontact", b"BC", receipt.encode(), b"\x00"]))


link.run(received)

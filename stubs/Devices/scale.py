"""Stands in for a price-computing scale speaking Dialog 06 (see IO_Drivers.WeightScales.Dialog06).
What lies on the plate is typed on its standard input in kilograms: "1.255" stable, "~1.255"
still moving. The till sends the unit price (cents), tare (grams) and text in record 01, 03, 04
or 05, answered with ACK, or NAK with a status; EOT ENQ asks the net weight: record 02, or NAK
with a status that record 08 asks for (record 09). Status 20 while moving, 21 when the plate has
not changed since the last weighing, 22 without a price, 30 under 0.020 kg, 31 under zero, 32
over 15 kg.

    python3 stubs/Devices/scale.py /tmp/dev0     (or tcp:PORT)"""
import link

STX, ETX, EOT, ENQ, ACK, NAK, ESC = b"\x02", b"\x03", b"\x04", b"\x05", b"\x06", b"\x15", b"\x1b"
plate = {"kg": 0.0, "moving": False, "changed": True}
article = {}
status = "00"
pending = b""


def reply(line, ok, code="00"):
    global status
    status = code
    line.write(ACK if ok else NAK)


def record(line, number, fields):
    if number == "08":
        line.write(STX + b"09" + ESC + status.encode() + ETX)
        return
    layout = {"01": ("price",), "03": ("price", "tare"), "04": ("price", "text"),
              "05": ("price", "tare", "text")}.get(number)
    if layout is None or len(fields) != len(layout):
        return reply(line, False, "10")
    values = dict(zip(layout, fields))
    if not (len(values["price"]) == 6 and values["price"].isdigit()):
        return reply(line, False, "11")
    if not (len(values.get("tare", "0000")) == 4 and values.get("tare", "0").isdigit()):
        return reply(line, False, "12")
    if len(values.get("text", "")) > 13:
        return reply(line, False, "13")
    article.update(price=int(values["price"]), tare=int(values.get("tare", "0")) / 1000,
                   text=values.get("text", ""))
    link.say("article", article["text"], article["price"], article["tare"])
    reply(line, True)


def weigh(line):
    net = round(plate["kg"] - article.get("tare", 0), 3)
    code = ("22" if "price" not in article else "20" if plate["moving"] else
            "21" if not plate["changed"] else "31" if net < 0 else "32" if plate["kg"] > 15 else
            "30" if net < 0.020 else "00")
    if code != "00":
        link.say("status", code)
        return reply(line, False, code)
    grams, price = round(net * 1000), article.pop("price")
    plate["changed"] = False
    link.say("weighed", grams)
    line.write(STX + b"02" + ESC + b"3" + ESC + b"%05d" % grams + ESC + b"%06d" % price + ESC +
               b"%06d" % round(grams * price / 1000) + ETX)


def received(line, data):
    global pending
    pending += data
    while pending:
        if pending[:2] == EOT + ENQ:
            pending = pending[2:]
            weigh(line)
        elif pending[:2] == EOT + STX and ETX in pending:
            end = pending.index(ETX)
            parts = pending[2:end].decode("ascii", "replace").split("\x1b")
            pending = pending[end + 1:]
            record(line, parts[0], parts[1:])
        elif pending[:1] == EOT and len(pending) < 2 or pending[:2] == EOT + STX:
            return
        else:
            pending = pending[1:]


def placed(line, typed):
    try:
        plate.update(kg=float(typed.lstrip("~")), moving=typed.startswith("~"), changed=True)
        link.say("plate", typed)
    except ValueError:
        pass


link.run(received, placed)

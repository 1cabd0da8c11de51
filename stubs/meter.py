#!/usr/bin/env python3
"""Stand-in for a Coherent PowerMax or Gentec power meter on a pseudo-terminal.

    python3 stubs/meter.py PowerMax|Gentec LINK WATTS...

Makes LINK a symbolic link to its port and answers the drivers' commands. Each reading is the
next of WATTS in turn (the last one repeats), less the zero offset. It removes LINK and exits on
SIGTERM.
"""
import os
import pty
import signal
import sys
import tty

GENTEC_LENGTHS = {"*PWC": 9, "*TLC": 12, "*OFF": 12, "*MUL": 11}
GENTEC_ACK = ("*ATT", "*ATF", "*CSU", "*ANT", "*ANF", "*CFT", "*CFF", "*CMW", "*CMX", "*CAU",
              "*SHI", "*SLO", "*FAS", "*TLC", "*MUL", "*OFF")


class Meter:
    def __init__(self, watts):
        self.watts = watts
        self.next = 0
        self.last = 0.0
        self.offset = 0.0
        self.wavelength = 0
        self.errors = 0

    def reading(self):
        self.last = self.watts[min(self.next, len(self.watts) - 1)]
        self.next += 1
        return self.last - self.offset

    def powermax(self, cmd):
        """Answers one PowerMax command; returns the reply lines."""
        if cmd == "READ?":
            return ["%g" % self.reading()]
        if cmd == "CONFigure:ZERO":
            self.offset = self.last
        elif cmd.startswith("CONFigure:WAVElength "):
            self.wavelength = int(cmd.split()[1])
        elif cmd in ("*RST", "SYSTem:RESTore"):
            self.offset = 0.0
        elif cmd == "SYSTem:STATus?":
            return ["T" if self.errors else "F"]
        elif cmd == "SYSTem:ERRor:COUNt?":
            return [str(self.errors)]
        elif cmd == "SYSTem:ERRor:CLEar":
            self.errors = 0
        else:
            self.errors += 1
        return []

    def gentec(self, cmd):
        """Answers one Gentec command; returns the reply lines."""
        if cmd == "*CVU":
            return ["ACK", "%.6E" % self.reading()]
        if cmd == "*SOU":
            self.offset = self.last
            return ["ACK"]
        if cmd.startswith("*PWC"):
            self.wavelength = int(cmd[4:])
        elif cmd[:4] in GENTEC_ACK:
            return ["ACK"]
        elif cmd == "*RST":
            return [""]
        return []


def commands(kind, buf):
    """Splits the complete commands off the front of buf; returns them and the rest."""
    cmds = []
    if kind == "PowerMax":
        while b"\n" in buf:
            line, buf = buf.split(b"\n", 1)
            cmds.append(line.decode("ascii", "replace").strip())
    else:
        while buf:
            if not buf.startswith(b"*"):
                buf = buf[1:]
                continue
            size = GENTEC_LENGTHS.get(buf[:4].decode("ascii", "replace"), 4)
            if len(buf) < size:
                break
            cmds.append(buf[:size].decode("ascii", "replace"))
            buf = buf[size:]
    return cmds, buf


def main():
    kind, link = sys.argv[1], sys.argv[2]
    meter = Meter([float(w) for w in sys.argv[3:]] or [0.0])
    answer = meter.powermax if kind == "PowerMax" else meter.gentec
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)

    def stop(signum, frame):
        os.remove(link)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    buf = b""
    while True:
        buf += os.read(master, 1024)
        cmds, buf = commands(kind, buf)
        for cmd in cmds:
            for line in answer(cmd):
                os.write(master, line.encode("ascii") + b"\r\n")


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stand-in for the building automation server's SOAP service (the Pointvalue web service).

Usage: pointvalue_server.py PORT VALUESFILE
Serves GetPointValue(CrypKey, PointName) and SetPointValue(CrypKey, PointName, PointValue) as
SOAP 1.1 document/literal in the namespace http://tempuri.org/ on 127.0.0.1:PORT. The values
file holds one point a line: PointName;PointValue;PointValueText;UnitsText;StatusText
(an empty PointValueText marks an analog point).
"""
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

NS = "http://tempuri.org/"
FIELDS = ("PointName", "PointValue", "PointValueText", "UnitsText", "StatusText")
points = {}


def load(path):
    with open(path) as f:
        for line in f:
            line = line.rstrip("\r\n")
            if line and not line.startswith("#"):
                values = line.split(";")
                points[values[0]] = dict(zip(FIELDS, values))


def answer(function, args):
    name = args.get("PointName", "")
    point = points.get(name)
    if point is None:
        return dict(PointName=name, Message="point <%s> is not known" % name,
                    Function=function, Result="DBCSA_FAIL")
    if function == "SetPointValue":
        value = args.get("PointValue", "")
        point["PointValue"] = value
        if point["PointValueText"]:
            point["PointValueText"] = value
    return dict(point, Message="", Function=function, Result="DBCSA_OK")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        call = ET.fromstring(body).find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
        function = call.tag.replace("{%s}" % NS, "")
        if function not in ("GetPointValue", "SetPointValue"):
            self.send_error(500, "unknown operation " + function)
            return
        args = {child.tag.replace("{%s}" % NS, ""): child.text or "" for child in call}
        result = "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in answer(function, args).items())
        reply = ('<?xml version="1.0" encoding="utf-8"?>'
                 '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
                 '<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>'
                 '</soap:Body></soap:Envelope>' % (function, NS, function, result, function, function)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    load(sys.argv[2])
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()

"""Stand-in for the ERP's SOAP web service (its `run` call), on 127.0.0.1:28880, for this machine only.

It numbers and keeps the purchase invoices it is sent (ZPW_PIHBT, ZPWPIH, ZPWUPD), keeps the tracking lines
(ZPW_INBTRK, ZPWPOTRACK) and answers order look-ups (ZPWPODET) from orders.xml beside it. Every call is appended
to calls.log beside it as one JSON line: publicName, the fields of each line, the invoice number given.
"""
import json
import os
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))
LOG = os.path.join(HERE, "calls.log")
ORDERS = os.path.join(HERE, "orders.xml")
PATH = "/adxwsvc/services/CAdxWebServiceXmlCC"
INVOICES = {"ZPW_PIHBT", "ZPWPIH", "ZPWUPD"}
TRACKING = {"ZPW_INBTRK", "ZPWPOTRACK"}
# The FLD positions that the program reads from a ZPWPODET answer, and the orders.xml attribute each shows.
ORDER_FIELDS = {0: "ZPO", 1: "SUPPLIER", 14: "INVOICE_AMOUNT"}
LINE_FIELDS = {0: "ZPO", 1: "SUPPLIER", 2: "ITEM", 3: "TEXT", 4: "TOTAL_QTY", 5: "QTY", 8: "WEIGHT",
               11: "PRICE", 13: "LINE"}

lock = threading.Lock()


def last_number():
    if not os.path.exists(LOG):
        return 0
    with open(LOG) as log:
        numbers = [json.loads(line).get("number") for line in log if line.strip()]
    return max((int(n[3:]) for n in numbers if n), default=0)


next_number = last_number() + 1


def fields(values, names, count):
    return "".join("<FLD NAME=%s>%s</FLD>" % (quoteattr(names.get(i, "")), escape(values.get(names.get(i), "")))
                   for i in range(count))


def order_details(po):
    for order in ET.parse(ORDERS).getroot().iter("ORDER"):
        if order.get("ZPO") == po:
            lines = "".join('<LIN NUM="%d">%s</LIN>' % (n, fields({**order.attrib, **line.attrib}, LINE_FIELDS, 14))
                            for n, line in enumerate(order.iter("LINE"), 1))
            return "<RESULT><GRP>%s</GRP><TAB>%s</TAB></RESULT>" % (fields(order.attrib, ORDER_FIELDS, 15), lines)
    return "<RESULT></RESULT>"


def run(body):
    """Returns the HTTP status and the answer to one SOAP `run` call."""
    global next_number
    envelope = ET.fromstring(body)
    name = (envelope.findtext(".//publicName") or "").strip()
    param = ET.fromstring((envelope.findtext(".//inputXml") or "").strip())
    lines = [{f.get("NAM"): f.text or "" for f in lin.iter("FLD")} for lin in param.iter("LIN")]
    lines = lines or [{f.get("NAME"): f.text or "" for f in param.iter("FLD")}]
    number, message = None, ""
    with lock:
        if name in INVOICES:
            number, next_number = "PIH%06d" % next_number, next_number + 1
            message = "Purchase invoice|Creation of " + number
        with open(LOG, "a") as log:
            log.write(json.dumps({"publicName": name, "lines": lines, "number": number}) + "\n")
    if name == "ZPWPODET":
        result = order_details(lines[0].get("ZPO", ""))
    elif name in INVOICES or name in TRACKING:
        rows = "".join('<LIN NUM="%d">%s</LIN>' % (n, "".join("<FLD NAME=%s>%s</FLD>" % (quoteattr(k), escape(v))
                                                              for k, v in line.items()))
                       for n, line in enumerate(lines, 1))
        result = "<RESULT><GRP><FLD NAME=\"NUM\">%s</FLD></GRP><TAB>%s</TAB></RESULT>" % (number or "", rows)
    else:
        return 500, "unknown publicName " + escape(name)
    return 200, ('<?xml version="1.0" encoding="UTF-8"?>'
                 '<soapenv:Envelope xmlns:soapenv="http://schemas.xmlsoap.org/soap/envelope/"><soapenv:Body>'
                 '<runResponse><runReturn><messages><message>%s</message></messages><resultXml>%s</resultXml>'
                 '<status>1</status></runReturn></runResponse></soapenv:Body></soapenv:Envelope>'
                 % (escape(message), escape(result)))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path.split("?")[0] != PATH:
            status, text = 404, "not found"
        else:
            try:
                status, text = run(body)
            except ET.ParseError as error:
                status, text = 500, escape(str(error))
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/xml;charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 28880), Handler).serve_forever()

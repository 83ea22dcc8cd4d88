#!/usr/bin/env python3
"""Stand-in for the broker's FX web service that FlexOrder calls (not the broker's own server).

It speaks the protocol in design.md: every call is a POST with its values in the query string,
and the answer is XML shaped like the response classes in src/Form1.cs. State (sessions,
rates, positions and orders) lives in memory while it runs.

    python3 stubs/fxservice.py [--port 8780] [--id demo] [--pw demo]
"""
import argparse
import datetime
import itertools
import random
import secrets
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

# code, name, first bid, currency units a lot
PAIRS = [(1, "USD/JPY", 150.0, 10000), (2, "EUR/JPY", 160.0, 10000), (3, "GBP/JPY", 190.0, 10000),
         (4, "AUD/JPY", 98.0, 10000), (5, "NZD/JPY", 90.0, 10000), (6, "CAD/JPY", 108.0, 10000),
         (7, "CHF/JPY", 170.0, 10000), (8, "ZAR/JPY", 8.5, 100000), (9, "HKD/JPY", 19.3, 100000),
         (10, "EUR/USD", 1.08, 10000)]
MIN_LOTS, MAX_LOTS, SPREAD_PIPS = 1, 100, 3
# list wrappers written in every answer of these calls, NG too, since the client reads their Length
LISTS = {"tsukaPairList": "tsukaPairList", "rateList": "rateList", "tategyokuList": "tategyokuList",
         "chumonList": "chumonList", "nariyukiKessaiChumon": "kessaiChumonList",
         "ocoKessaiChumon": "ocoKessaiChumonList"}


def pip(code):
    return 0.01 if PAIRS[code - 1][1].endswith("JPY") else 0.0001


def fmt(code, value):
    return ("%.3f" if pip(code) == 0.01 else "%.5f") % value


def now_text():
    return datetime.datetime.now().strftime("%Y/%m/%d %H:%M:%S")


class Market:
    def __init__(self, account, seed=1):
        self.account = account
        self.lock = threading.Lock()
        self.rnd = random.Random(seed)
        self.numbers = itertools.count(1001)
        self.sessions = {}  # cookie -> [id, signed in]
        self.open = {p[0]: p[2] for p in PAIRS}
        self.bid = dict(self.open)
        self.high = dict(self.open)
        self.low = dict(self.open)
        self.positions = {}  # number -> dict
        self.groups = []  # pending order groups: dict(code, type, orders, position)
        self.cancelled = set()

    def ask(self, code):
        return self.bid[code] + SPREAD_PIPS * pip(code)

    def move(self):
        for code in self.bid:
            self.bid[code] = round(self.bid[code] + self.rnd.choice((-1, 1)) * self.rnd.randint(1, 20) * pip(code) / 10, 6)
            self.high[code] = max(self.high[code], self.bid[code])
            self.low[code] = min(self.low[code], self.bid[code])


def add(parent, tag, text=None, **attrs):
    e = ET.SubElement(parent, tag, {k: str(v) for k, v in attrs.items()})
    if text is not None:
        e.text = str(text)
    return e


class Refused(Exception):
    pass


def number(text, kind=float):
    try:
        return kind(text)
    except (TypeError, ValueError):
        raise Refused("数値が正しくありません: %s" % text)


class Handler(BaseHTTPRequestHandler):
    market = None

    def log_message(self, *args):
        pass

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        name = url.path.rsplit("/", 1)[-1].replace(".do", "")
        root = ET.Element(("login" if name == "auth" else name) + "Response")
        status = add(root, "responseStatus", "OK")
        message = add(root, "message", "")
        if name in LISTS:
            add(root, LISTS[name])
        cookie = None
        with self.market.lock:
            try:
                if url.path == "/ws/login.do":
                    cookie = self.login(q, message)
                elif url.path == "/ws/auth.do":
                    self.auth(q, message)
                elif url.path.startswith("/ws/fx/") and hasattr(self, "fx_" + name):
                    session = self.market.sessions.get(self.cookie())
                    if not session or not session[1]:
                        raise Refused("ログインしていません。")
                    getattr(self, "fx_" + name)(q, root, message)
                else:
                    self.send_error(404)
                    return
            except Refused as refused:
                status.text = "NG"
                message.text = str(refused)
        body = b'<?xml version="1.0" encoding="utf-8"?>' + ET.tostring(root, encoding="utf-8", xml_declaration=False)
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        if cookie:
            self.send_header("Set-Cookie", "JSESSIONID=%s; Path=/" % cookie)
        self.end_headers()
        self.wfile.write(body)

    def cookie(self):
        for part in (self.headers.get("Cookie") or "").split(";"):
            key, _, value = part.strip().partition("=")
            if key == "JSESSIONID":
                return value
        return None

    # --- session ---
    def login(self, q, message):
        if not q.get("id"):
            raise Refused("IDを入力してください。")
        cookie = secrets.token_hex(16)
        self.market.sessions[cookie] = [q["id"], False]
        message.text = "セッションを開始しました。"
        return cookie

    def auth(self, q, message):
        session = self.market.sessions.get(self.cookie())
        if not session or session[0] != q.get("id"):
            raise Refused("セッションがありません。ログインからやり直してください。")
        if (q.get("id"), q.get("pw")) != self.market.account:
            raise Refused("IDまたはパスワードが正しくありません。")
        session[1] = True
        message.text = "ログインしました。"

    # --- checks ---
    def pair(self, q):
        code = number(q.get("tkt"), int)
        if not 1 <= code <= len(PAIRS):
            raise Refused("通貨ペアが正しくありません。")
        return code

    def lots(self, text):
        lots = number(text, int)
        if not MIN_LOTS <= lots <= MAX_LOTS:
            raise Refused("数量は%d～%d単位で指定してください。" % (MIN_LOTS, MAX_LOTS))
        return lots

    def side(self, q):
        if q.get("bbt") not in ("0", "1"):
            raise Refused("売買区分が正しくありません。")
        return q["bbt"]

    def expiry(self, q):
        if q.get("dat") == "2":
            return ""
        if q.get("dat") != "3":
            raise Refused("有効期限区分が正しくありません。")
        try:
            limit = datetime.datetime.strptime(q.get("ykd", ""), "%Y%m%d%H")
        except ValueError:
            raise Refused("有効期限が正しくありません: %s" % q.get("ykd"))
        if limit <= datetime.datetime.now():
            raise Refused("有効期限が過去の日時です。")
        return limit.strftime("%Y/%m/%d %H:%M:%S")

    def position(self, q):
        number_text = q.get("tga[0].tgk")
        pos = self.market.positions.get(number_text)
        if pos is None:
            raise Refused("建玉番号 %s の建玉はありません。" % number_text)
        lots = self.lots(q.get("tga[0].thn"))
        unit = PAIRS[pos["code"] - 1][3]
        if lots * unit > pos["suryo"] - pos["chumon"]:
            raise Refused("決済可能な数量を超えています。")
        return pos, lots * unit

    def new_order(self, code, torihiki, baibai, suryo, rate, shikko, expiry):
        return {"bango": str(next(self.market.numbers)), "torihiki": torihiki, "baibai": baibai, "suryo": suryo,
                "rate": fmt(code, rate), "shikko": shikko, "time": now_text(), "kigen": "1" if expiry else "0",
                "expiry": expiry}

    # --- /ws/fx/ calls ---
    def fx_tsukaPairList(self, q, root, message):
        items = root.find("tsukaPairList")
        for code, name, _, unit in PAIRS:
            item = add(items, "tsukaPairListItem", tsukaPairCode=code, tsukaPairName=name)
            add(item, "maxTorihikiSuryo", MAX_LOTS)
            add(item, "minTorihikiSuryo", MIN_LOTS)
            add(item, "torihikiTani", unit)

    def fx_rateList(self, q, root, message):
        m = self.market
        m.move()
        items = root.find("rateList")
        for code, name, _, unit in PAIRS:
            item = add(items, "rateListItem")
            add(item, "tsukaPair", tsukaPairCode=code)
            for tag, value in (("bid", m.bid[code]), ("ask", m.ask(code)), ("zenjitsuhi", m.bid[code] - m.open[code]),
                               ("bidHigh", m.high[code]), ("bidLow", m.low[code])):
                add(item, tag, fmt(code, value))
            add(item, "uriSwap", -code * 10)
            add(item, "kaiSwap", code * 10 - 5)
            add(item, "hasseibi", datetime.date.today().strftime("%Y/%m/%d"))
            add(item, "fuyoNissu", 1)

    def fx_nariyukiChumon(self, q, root, message):
        m = self.market
        code, baibai, lots = self.pair(q), self.side(q), self.lots(q.get("thn"))
        fill = m.ask(code) if baibai == "0" else m.bid[code]
        if q.get("slp", "") != "":
            slippage = number(q["slp"])
            if abs(fill - number(q.get("gnp"))) > slippage * pip(code) + 1e-9:
                raise Refused("スリッページ%spipsを超えたため約定しませんでした。" % q["slp"])
        order = self.new_order(code, "0", baibai, lots * PAIRS[code - 1][3], fill, "0", "")
        pos = {"bango": str(next(m.numbers)), "code": code, "baibai": baibai, "suryo": order["suryo"],
               "chumon": 0, "rate": fill, "time": now_text()}
        m.positions[pos["bango"]] = pos
        add(root, "chumonBango", order["bango"])
        add(root, "tategyokuBango", pos["bango"])
        add(root, "yakujoRate", fmt(code, fill))
        message.text = "約定しました。"

    def fx_tsujoChumon(self, q, root, message):
        code, baibai, lots = self.pair(q), self.side(q), self.lots(q.get("thn"))
        rate = number(q.get("crp"))
        if q.get("sjt") not in ("1", "2") or rate <= 0:
            raise Refused("執行条件または注文レートが正しくありません。")
        order = self.new_order(code, "0", baibai, lots * PAIRS[code - 1][3], rate, q["sjt"], self.expiry(q))
        self.market.groups.append({"code": code, "type": "0", "orders": [order], "position": None})
        add(root, "chumonBango", order["bango"])
        message.text = "注文を受け付けました。"

    def fx_nariyukiKessaiChumon(self, q, root, message):
        m = self.market
        pos, suryo = self.position(q)
        code = pos["code"]
        fill = m.bid[code] if pos["baibai"] == "0" else m.ask(code)
        order = self.new_order(code, "1", "1" if pos["baibai"] == "0" else "0", suryo, fill, "0", "")
        pos["suryo"] -= suryo
        if pos["suryo"] == 0:
            del m.positions[pos["bango"]]
        item = add(root.find("kessaiChumonList"), "kessaiChumonListItem")
        add(item, "chumonBango", order["bango"])
        add(item, "kessaiTategyokuBango", pos["bango"])
        message.text = "%sで決済しました。" % fmt(code, fill)

    def fx_ocoKessaiChumon(self, q, root, message):
        m = self.market
        pos, suryo = self.position(q)
        code = pos["code"]
        limit, stop = number(q.get("srp")), number(q.get("grp"))
        expiry = self.expiry(q)
        if pos["baibai"] == "0":
            now, right = m.bid[code], limit > m.bid[code] > stop
        else:
            now, right = m.ask(code), limit < m.ask(code) < stop
        if not right:
            raise Refused("指値は現在レート%sより利益側、逆指値は損失側で指定してください。" % fmt(code, now))
        side = "1" if pos["baibai"] == "0" else "0"
        orders = [self.new_order(code, "1", side, suryo, limit, "1", expiry),
                  self.new_order(code, "1", side, suryo, stop, "2", expiry)]
        m.groups.append({"code": code, "type": "2", "orders": orders, "position": pos["bango"]})
        pos["chumon"] += suryo
        item = add(root.find("ocoKessaiChumonList"), "ocoKessaiChumonListItem")
        add(item, "sashineChumonBango", orders[0]["bango"])
        add(item, "gyakusashiChumonBango", orders[1]["bango"])
        add(item, "kessaiTategyokuBango", pos["bango"])
        message.text = "OCO注文を受け付けました。"

    def fx_chumonList(self, q, root, message):
        items = root.find("chumonList")
        for group in self.market.groups:
            item = add(items, "chumonListItem")
            add(item, "tsukaPair", tsukaPairCode=group["code"])
            add(item, "chumonType", group["type"])
            for o in group["orders"]:
                chumon = add(item, "chumon", chumonBango=o["bango"])
                for tag, value in (("henkoTorikeshiKano", "1"), ("torihiki", o["torihiki"]), ("baibai", o["baibai"]),
                                   ("hatchuSuryo", o["suryo"]), ("chumonRate", o["rate"]), ("shikko", o["shikko"]),
                                   ("hatchuNichiji", o["time"]), ("yukoKigen", o["kigen"]),
                                   ("yukoNichiji", o["expiry"]), ("fuseiritsuRiyu", ""), ("yakujoRate", ""),
                                   ("yakujoNichiji", "")):
                    add(chumon, tag, value)

    def fx_chumonTorikeshi(self, q, root, message):
        m = self.market
        bango = q.get("cmk")
        for group in m.groups:
            if any(o["bango"] == bango for o in group["orders"]):
                m.groups.remove(group)
                m.cancelled.update(o["bango"] for o in group["orders"])
                pos = m.positions.get(group["position"])
                if pos:
                    pos["chumon"] -= group["orders"][0]["suryo"]
                message.text = "取り消しました。"
                return
        if bango in m.cancelled:
            message.text = "取消済みです。"
            return
        raise Refused("注文番号 %s の注文はありません。" % bango)

    def fx_tategyokuList(self, q, root, message):
        m = self.market
        items = root.find("tategyokuList")
        for pos in m.positions.values():
            code = pos["code"]
            now = m.bid[code] if pos["baibai"] == "0" else m.ask(code)
            gain = (now - pos["rate"]) * pos["suryo"] * (1 if pos["baibai"] == "0" else -1)
            if not PAIRS[code - 1][1].endswith("JPY"):
                gain *= m.bid[1]
            item = add(items, "tategyokuListItem")
            add(item, "tsukaPair", tsukaPairCode=code)
            for tag, value in (("chumonKano", "1"), ("baibai", pos["baibai"]), ("tategyokuBango", pos["bango"]),
                               ("yakujoNichiji", pos["time"]), ("suryo", pos["suryo"]), ("chumonSuryo", pos["chumon"]),
                               ("tategyokuRate", fmt(code, pos["rate"])), ("hyokaRate", fmt(code, now)),
                               ("ruikeiSwap", 0), ("hyokaSoneki", round(gain))):
                add(item, tag, value)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8780)
    parser.add_argument("--id", default="demo")
    parser.add_argument("--pw", default="demo")
    args = parser.parse_args()
    Handler.market = Market((args.id, args.pw))
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("fxservice: http://localhost:%d (ID %s)" % (args.port, args.id), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

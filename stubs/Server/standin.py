#!/usr/bin/env python3
"""Stand-in for the outside servers SharePint calls over HTTP(S); nothing here reaches the network.

Stands in for: the user centre, coupon, recharge-card and PC print-order platforms
(SharePint.Code.UserCenterHelper: the *.example hosts and the fixed IP 203.0.113.10:8080), the
print-shop partner register (OauthController), the recharge QR code (AoPrinterController), the
school-list notices (WordGradeController), the Oye printer cloud upload (PubVar.PostForm to
p.oyewifi.com), the printer platform behind stubs/Lib/LiYinPrint, the SMS gateway behind
stubs/Lib/Aliyun and the WeChat avatars (wx-avatar.example, named by stubs/Lib/Senparc). The
site reaches it as its HTTP proxy (start.sh sets http_proxy for the FastCGI server; Web.config's
system.net/defaultProxy uses it): plain requests carry the absolute URI, https hosts come through
CONNECT and get TLS with the certificate start.sh makes.

    python3 standin.py [--port 18900] [--state DIR] [--site SRC] [--cert PEM --key PEM]

State is one JSON file, DIR/state.json (tables below); uploads go to DIR/uploads/, SMS to
DIR/sms.log. Admin paths, asked directly (http://127.0.0.1:PORT/_standin/...):
    GET  /_standin/state            the whole state      GET /_standin/state/<table>  one table
    POST /_standin/add/<table>      add a row, or a JSON list of rows; missing fields get the
                                    defaults below, a missing id the next free one -> the rows
    POST /_standin/reset            back to the first state (one shop, one printer)
Tables: users (by unionid), couponTypes (what userGetCoupon hands out, by id = cid), coupons
(a user's coupons: state 0 usable, 1 bound to an order, 2 used), cards (a shop's recharge-card
products), userCards (cards a user holds; userpay > 0 = paid), cardRecords, shops (printingid),
printers (printerId; page/colour/duplex lists, prices [{colour, page, duplex, price}]), pcOrders
(openId, orderNo), jobs, orders, sms, notices.
Money is in fen. Example: curl -d '{"unionid":"u1","reductionmoney":200}' \
    http://127.0.0.1:18900/_standin/add/coupons
"""
import argparse, datetime, hashlib, json, math, os, re, ssl, struct, threading, uuid, zlib
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

LOCK = threading.Lock()
ARGS = None
STATE = {}
TABLES = ["users", "couponTypes", "coupons", "cards", "userCards", "cardRecords", "shops",
          "printers", "pcOrders", "jobs", "orders", "sms", "notices"]
ID_FIELD = {"printers": "printerId", "users": "unionid"}
USE_MODE = {0: "通用券", 1: "PC券", 2: "快印券", 3: "文印券"}


def now(fmt="%Y-%m-%d %H:%M:%S", days=0):
    return (datetime.datetime.now() + datetime.timedelta(days=days)).strftime(fmt)


def coupon_defaults():
    return {"couponname": "打印券", "couponusecondition": "", "satisfymoney": 0, "reductionmoney": 100,
            "printingid": 0, "usemode": 0, "usetype": 0, "obtainsource": 0, "mediatype": 1001,
            "pagesize": 3001, "colour": 4001, "duplex": 2001, "givepapercount": 0, "memo": "",
            "type": 0, "coupontimestart": now("%Y-%m-%d"), "coupontimeend": now("%Y-%m-%d", 30)}


def card_defaults():
    return {"printingid": 1, "printingname": "", "name": "储值卡", "memo": "", "balance": 5000,
            "buymoney": 5000, "money": 5000, "islimit": 0, "valid": 1, "discount": 100,
            "sttime": now(), "edtime": now(days=365)}


def first_state():
    shop = {"id": 1, "name": "本机打印店", "address": "127.0.0.1", "person": "店主", "phone": "13800000000",
            "lon": 116.397, "lat": 39.909, "wxUsers": []}
    prices = [{"colour": c, "page": p, "duplex": d, "price": base * (2 if p == "A3" else 1) * (1 if d == "单面" else 2)}
              for c, base in (("黑白", 20), ("彩色", 100)) for p in ("A4", "A3") for d in ("单面", "双面")]
    printer = {"printerId": 1001, "printingid": 1, "printingName": shop["name"], "printerName": "一号打印机",
               "address": shop["address"], "lon": shop["lon"], "lat": shop["lat"], "state": 1,
               "page": "A4,A3", "colour": "黑白,彩色", "duplex": "单面,双面", "prices": prices}
    state = {t: [] for t in TABLES}
    state["shops"].append(shop)
    state["printers"].append(printer)
    return state


def path_of(name):
    return os.path.join(ARGS.state, name)


def save():
    tmp = path_of("state.json.tmp")
    with open(tmp, "w", encoding="utf-8") as f:
        json.dump(STATE, f, ensure_ascii=False, indent=1)
    os.replace(tmp, path_of("state.json"))


def load():
    global STATE
    os.makedirs(ARGS.state, exist_ok=True)
    try:
        with open(path_of("state.json"), encoding="utf-8") as f:
            STATE = json.load(f)
    except (OSError, ValueError):
        STATE = first_state()
    for t in TABLES:
        STATE.setdefault(t, [])
    save()


def find(table, **match):
    return [r for r in STATE[table] if all(str(r.get(k)) == str(v) for k, v in match.items())]


def one(table, **match):
    rows = find(table, **match)
    return rows[0] if rows else None


def add(table, row):
    if table == "coupons" and row.get("cid") is not None:
        base = dict(one("couponTypes", id=row["cid"]) or {})
        base.pop("id", None)
        row = {**base, **row}
    defaults = {"couponTypes": coupon_defaults(), "coupons": {**coupon_defaults(), "state": 0, "unionid": "", "orderNo": ""},
                "cards": card_defaults(), "shops": {"name": "", "address": "", "person": "", "phone": "", "lon": 0, "lat": 0, "wxUsers": []},
                "printers": {"printingid": 1, "printerName": "", "address": "", "lon": 0, "lat": 0, "state": 1,
                             "page": "A4", "colour": "黑白", "duplex": "单面", "prices": []}}.get(table, {})
    if table == "userCards":
        product = one("cards", id=row.get("cardId")) or {}
        base = {**card_defaults(), **{k: v for k, v in product.items() if k != "id"}}
        base["isLimit"] = base.pop("islimit")
        defaults = {**base, "unionid": "", "cardnumber": str(10000000 + len(STATE[table]) + 1), "orderNo": ""}
        defaults["userpay"] = row.get("buymoney", defaults["buymoney"]) or 1
    row = {**defaults, **row}
    key = ID_FIELD.get(table, "id")
    if row.get(key) in (None, "") and key != "unionid":
        row[key] = max([int(r[key]) for r in STATE[table] if str(r.get(key)).isdigit()] + [0]) + 1
    if table in ("printers", "cards") and not row.get("printingName", row.get("printingname")):
        row["printingName" if table == "printers" else "printingname"] = (one("shops", id=row["printingid"]) or {}).get("name", "")
    STATE[table].append(row)
    return row


# ---- user centre and coupons ------------------------------------------------------------

def user(unionid, **fields):
    u = one("users", unionid=unionid)
    if u is None:
        u = add("users", {"unionid": unionid, "openid": "", "nickname": "", "headimgurl": "", "sex": 0, "country": "",
                          "province": "", "city": "", "school": "", "college": "", "profession": "", "phone": ""})
    u.update({k: v for k, v in fields.items() if v is not None})
    return u


def in_time(c):
    today = now("%Y-%m-%d")
    return str(c["coupontimestart"])[:10] <= today <= str(c["coupontimeend"])[:10]


def usable(c, printingid=None):
    return c["state"] == 0 and in_time(c) and (printingid is None or int(c["printingid"]) in (0, int(printingid)))


def coupon_n(c):
    keys = coupon_defaults().keys()
    return {"id": c["id"], "state": c["state"], **{k: c[k] for k in keys}}


def coupon_s(c):
    shop = one("shops", id=c["printingid"]) or {}
    return {"couponid": c["id"], "useModeName": USE_MODE.get(int(c["usemode"]), "未知"), "couponName": c["couponname"],
            "satisfyMoney": c["satisfymoney"], "satisfyMoneyY": "%.2f" % (c["satisfymoney"] / 100),
            "reductionMoney": c["reductionmoney"], "reductionMoneyY": "%.2f" % (c["reductionmoney"] / 100),
            "couponTimeStart": c["coupontimestart"], "couponTimeEnd": c["coupontimeend"], "useMode": c["usemode"],
            "obtainSource": c["obtainsource"], "printingidName": shop.get("name", "平台"),
            "isUsed": "1" if usable(c) else "0"}


def user_coupon(unionid, cid):
    c = one("coupons", id=cid)
    return c if c and c["unionid"] == unionid else None


def legacy(name, b):
    """Family S on apiUrl: {"state": bool, "data": ...}."""
    unionid = b.get("unionid", b.get("unionId"))
    if name in ("setunifieduserbywy", "setunifieduserinfobywy", "setunifieduserschoolbywy", "setunifieduserphonebywy"):
        if not unionid:
            return {"state": False, "msg": "unionid is empty"}
        fields = {k: b.get(k) for k in ("openid", "headimgurl", "nickname", "sex", "country", "province", "city",
                                        "school", "college", "profession", "phone")}
        fields.update(school=b.get("schoolName", fields["school"]), college=b.get("collegeName", fields["college"]),
                      profession=b.get("professionName", fields["profession"]))
        return {"state": True, "data": user(unionid, **fields)}
    if name == "getunifiedcouponbycid":
        vals = list(b.values())  # the body's names are unknown (a tuple type): read by position too
        unionid = b.get("unionId", vals[1] if len(vals) > 1 else "")
        cid = b.get("couponId", vals[3] if len(vals) > 3 else 0)
        c = user_coupon(unionid, cid)
        return {"state": True, "data": coupon_s(c)} if c else {"state": False, "data": None}
    if name == "getunifiedcouponlistbyprintingiduser":
        mine = [c for c in find("coupons", unionid=unionid)
                if usable(c, b.get("printingId")) and c["satisfymoney"] <= int(b.get("satisfyMoney") or 0)]
        return {"state": True, "data": {"CouponPlatformList": [coupon_s(c) for c in mine if int(c["printingid"]) == 0],
                                        "CouponPrinngList": [coupon_s(c) for c in mine if int(c["printingid"]) != 0]}}
    if name == "getunifiedcouponlistbyuserall":
        mine = find("coupons", unionid=unionid)
        return {"state": True, "data": {
            "CouponList": [coupon_s(c) for c in mine if usable(c)],
            "CouponUsedList": [coupon_s(c) for c in mine if c["state"] != 0],
            "CouponExpiredList": [coupon_s(c) for c in mine if c["state"] == 0 and not in_time(c)]}}
    c = user_coupon(unionid, b.get("couponId"))
    if c is None:
        return {"state": False, "msg": "优惠券不存在"}
    if name == "getunifiedcoupontimebycidxxc":
        return {"state": usable(c, b.get("printingId"))}
    if name == "setunifiedcouponbyuserexchangexxc":  # turns the coupon into a general one (use mode 0)
        ok = usable(c, b.get("printingId"))
        if ok:
            c["usemode"] = 0
        return {"state": ok}
    if name == "setunifiedcouponbyuserboundxxc":
        ok = usable(c, b.get("printingId"))
        if ok:
            c.update(state=1, orderNo=b.get("orderNo", ""))
        return {"state": ok}
    if name == "setunifiedcouponbyuserunboundxxc":
        ok = c["state"] == 1
        if ok:
            c.update(state=0, orderNo="")
        return {"state": ok}
    return None


def coupon_api(name, b):
    """Family E under /platform-framework/api/coupon/: {"errno": 0, "data": ...}."""
    fail = lambda msg: {"errno": 1, "errmsg": msg}
    unionid = b.get("unionId", b.get("unionid", b.get("unionID")))
    if name == "getUserPhone":
        u = one("users", unionid=unionid)
        return {"errno": 0, "data": {"phone": u["phone"]}} if u else fail("用户不存在")
    if name == "getUserPhoneCount":
        return {"errno": 0, "data": len([u for u in STATE["users"] if b.get("phone") and u["phone"] == b["phone"]])}
    if name in ("userGetCoupon", "userHasGetCoupon"):
        had = [c for c in find("coupons", unionid=unionid) if str(c.get("cid")) == str(b.get("cid"))]
        if name == "userHasGetCoupon":
            return {"errno": 0, "data": "已领取优惠券" if had else "未领取优惠券"}
        kind = one("couponTypes", id=b.get("cid"))
        if not unionid or kind is None or not in_time(kind):
            return fail("优惠券不存在")
        if had:
            return fail("已领取优惠券")
        user(unionid, openid=b.get("openId"), nickname=b.get("nickName"), headimgurl=b.get("headImg"), sex=b.get("sex"),
             phone=b.get("phone"), country=b.get("country"), province=b.get("province"), city=b.get("city"))
        return {"errno": 0, "data": add("coupons", {"cid": kind["id"], "unionid": unionid})["id"]}
    if name in ("userCouponList", "userCanUserCouponList"):
        mine = find("coupons", unionid=unionid)
        if name == "userCanUserCouponList":
            mine = [c for c in mine if usable(c, b.get("printingid"))]
        return {"errno": 0, "data": [coupon_n(c) for c in mine]}
    c = one("coupons", id=b.get("couponNumber", b.get("couponId", b.get("id"))))
    if c is None:
        return fail("优惠券不存在")
    if name == "getUserCouponInfo":
        return {"errno": 0, "data": coupon_n(c)}
    if name == "getUserCanUse":
        return {"errno": 0, "data": "可用" if usable(c, b.get("printingId")) else "不可用"}
    if c["unionid"] != unionid:
        return fail("不是该用户的优惠券")
    if name == "couponBind":
        if c["state"] == 1 and c["orderNo"] == b.get("tradeCode"):
            return {"errno": 0, "data": c["id"]}
        if not usable(c, b.get("printingId")):
            return fail("优惠券不可用")
        c.update(state=1, orderNo=b.get("tradeCode", ""))
        return {"errno": 0, "data": c["id"]}
    if name == "couponUnBind":
        if c["state"] != 1 or c["orderNo"] != b.get("tradeCode"):
            return fail("优惠券未绑定该订单")
        c.update(state=0, orderNo="")
        return {"errno": 0, "data": c["id"]}
    if name == "couponUse":
        if not (usable(c, b.get("printingId")) or (c["state"] == 1 and c["orderNo"] == b.get("orderNo"))):
            return fail("优惠券不可用")
        c.update(state=2, orderNo=b.get("orderNo", ""), usedTime=now())
        return {"errno": 0, "data": c["id"]}
    return None


# ---- recharge cards ---------------------------------------------------------------------

def card_out(c, camel):
    out = {k: v for k, v in c.items() if k not in ("unionid", "orderNo", "cardId")}
    if not camel and "isLimit" in out:
        out["islimit"] = out.pop("isLimit")
    return out


def valid_cards(unionid, printingid):
    return [c for c in find("userCards", unionid=unionid)
            if (int(printingid or 0) == 0 or int(c["printingid"]) == int(printingid))
            and c["userpay"] > 0 and c["balance"] > 0 and c["sttime"] <= now() <= c["edtime"]]


def plan(cards, money):
    """Spends the cards that end first; a card's discount (percent) lowers what it pays."""
    rest, taken = int(money), []
    for c in sorted(cards, key=lambda c: c["edtime"]):
        if rest <= 0:
            break
        d = int(c.get("discount") or 100)
        need = (rest * d + 99) // 100
        take = min(need, c["balance"])
        taken.append((c, take))
        rest -= rest if take == need else take * 100 // d
    return sum(t for _, t in taken), rest, taken


def spend(unionid, printingid, orderNo, taken):
    for c, take in taken:
        c["balance"] -= take
        add("cardRecords", {"cardId": c["id"], "unionid": unionid, "createTime": now(), "orderNo": orderNo or "",
                            "printingid": int(printingid or c["printingid"]), "printingname": c["printingname"],
                            "paymoney": take, "cardbalance": c["balance"]})


def card_api(name, q, b):
    """Si0035 (a shop's card products), Si0036 (a user's cards), Si0037 (card records): {"code": 0, ...}."""
    fail = lambda msg: {"code": 1, "msg": msg}
    arg = lambda k: q.get(k, b.get(k))
    if name == "Si0035/queryAll":
        return {"code": 0, "list": [card_out(c, False) for c in find("cards", printingid=arg("printingid"))]}
    if name == "Si0035/info":
        c = one("cards", id=arg("id"))
        return {"code": 0, "si0035": card_out(c, False)} if c else fail("储值卡不存在")
    if name in ("Si0036/canBuy", "Si0036/willbuycard"):
        unionid = b.get("weiXinUnionId", b.get("unionId"))
        product = one("cards", id=b.get("cardQty", b.get("cardId")))
        if not unionid or product is None or int(product["printingid"]) != int(b.get("bizCode", b.get("printingId")) or 0):
            return fail("储值卡不存在")
        if int(product["valid"]) != 1 or (int(product["islimit"]) == 1 and find("userCards", unionid=unionid, cardId=product["id"])):
            return fail("不能购买该储值卡")
        if name == "Si0036/canBuy":
            return {"code": 0}
        order = "RC" + now("%Y%m%d%H%M%S") + uuid.uuid4().hex[:6]
        add("userCards", {"cardId": product["id"], "unionid": unionid, "userpay": 0, "orderNo": order})
        return {"code": 0, "OrderNo": order}
    if name in ("Si0036/queryAllValid", "Si0036/queryAllInValid"):
        good = valid_cards(arg("unionid"), arg("printingid"))
        mine = [c for c in find("userCards", unionid=arg("unionid"))
                if int(arg("printingid") or 0) in (0, int(c["printingid"])) and c["userpay"] > 0]
        rows = good if name.endswith("queryAllValid") else [c for c in mine if c not in good]
        return {"code": 0, "list": [card_out(c, True) for c in rows]}
    if name == "Si0036/info":
        c = one("userCards", id=arg("id"))
        return {"code": 0, "data": card_out(c, False)} if c else fail("储值卡不存在")
    if name == "Si0036/queryUserHasCardAndPrintingHasCanBuyCard":
        has = bool(find("cards", printingid=arg("printingid"), valid=1))
        low = sum(c["balance"] for c in valid_cards(arg("unionid"), arg("printingid"))) < int(arg("balance") or 0)
        return {"errno": 0, "data": {"PrintingHasCard": str(has).lower(), "userCarBalanceLessThenBlance": str(low).lower()}}
    if name in ("Si0037/queryAll", "Si0037/list"):
        rows = sorted(find("cardRecords", unionid=arg("unionid")), key=lambda r: -r["id"])
        rows = [{k: v for k, v in r.items() if k != "unionid"} for r in rows]
        if name == "Si0037/queryAll":
            return {"code": 0, "list": rows}
        size, page = max(int(arg("size") or 10), 1), max(int(arg("page") or 1), 1)
        return {"code": 0, "list": {"count": len(rows), "totalPages": math.ceil(len(rows) / size),
                                    "data": rows[(page - 1) * size: page * size]}}
    unionid = b.get("unionId", b.get("unionid"))
    printingid = b.get("departmentId", b.get("printingId"))
    money = int(b.get("deductionMoney", b.get("money")) or 0)
    orderNo = b.get("number", b.get("outTradeNo"))
    cards = valid_cards(unionid, printingid)
    if name == "Si0036/deduction":
        cards = [c for c in cards if str(c["id"]) == str(b.get("deductionType"))]
    taken_total, rest, taken = plan(cards, money)
    if name == "Si0036/calcDeductionFee":
        return {"code": 0, "data": {"deduction": taken_total, "nodeduction": rest}}
    if money <= 0 or taken_total == 0 or (orderNo and find("cardRecords", orderNo=orderNo)):
        return fail("扣费失败")
    if rest > 0 and name != "Si0036/deductionA":
        return fail("余额不足")
    spend(unionid, printingid, orderNo, taken)
    return {"code": 0, "data": {"deduction": taken_total, "nodeduction": rest}}


# ---- printer platform, device cloud, the rest ----------------------------------------------

def distance_km(lng1, lat1, lng2, lat2):
    p = math.pi / 180
    a = (math.sin((lat2 - lat1) * p / 2) ** 2
         + math.cos(lat1 * p) * math.cos(lat2 * p) * math.sin((lng2 - lng1) * p / 2) ** 2)
    return round(12742 * math.asin(math.sqrt(a)), 3)


def printer_out(p):
    return {k: v for k, v in p.items() if k != "prices"}


def printer_api(name, q, b):
    """The printer platform the LiYinPrint stand-in asks (host printer-platform.example)."""
    if name == "printers":
        lng, lat, key = float(q.get("lng") or 0), float(q.get("lat") or 0), q.get("key") or ""
        rows = [dict(printer_out(p), distance=distance_km(lng, lat, p["lon"], p["lat"])) for p in STATE["printers"]
                if key in p["printerName"] or key in p["address"]]
        return 200, sorted(rows, key=lambda r: r["distance"])
    p = one("printers", printerId=q.get("printerId", b.get("printerId")))
    if p is None:
        return 404, {"state": False, "msg": "打印机不存在"}
    if name == "printer":
        return 200, printer_out(p)
    if name == "setting":
        return 200, {k: p[k] for k in ("page", "colour", "duplex")}
    if name == "price":
        hit = [r["price"] for r in p["prices"] if (r["colour"], r["page"], r["duplex"]) == (q.get("colour"), q.get("page"), q.get("duplex"))]
        return (200, {"price": hit[0]}) if hit else (404, {"msg": "没有该规格的价格"})
    if str(b.get("printingid")) != str(p["printingid"]):
        return 200, {"state": False, "msg": "打印机不属于该打印点", "orderNo": ""}
    if name == "job" and p["state"] != 1:
        return 200, {"state": False, "msg": "打印机不在线", "orderNo": ""}
    row = add("jobs" if name == "job" else "orders", {**b, "channel": "printer-platform", "time": now(),
                                                     "platformNo": now("%Y%m%d%H%M%S") + uuid.uuid4().hex[:8]})
    return 200, {"state": True, "msg": "SUCCESS", "orderNo": row["platformNo"]}


def oye_upload(ctype, body):
    form = BytesParser(policy=HTTP).parsebytes(b"Content-Type: " + ctype.encode() + b"\r\n\r\n" + body)
    fields, data, filename = {}, b"", ""
    for part in form.iter_parts():
        name = part.get_param("name", header="content-disposition")
        if part.get_filename() is not None:
            filename, data = os.path.basename(part.get_filename()), part.get_payload(decode=True) or b""
        else:
            fields[name] = (part.get_payload(decode=True) or b"").decode("utf-8", "replace")
    if not data or not fields.get("upload_printer_id"):
        return {"code": 1, "msg": "no file or printer", "file_pages": "0", "print_job_uuid": ""}
    job = str(uuid.uuid4())
    os.makedirs(path_of("uploads"), exist_ok=True)
    saved = os.path.join("uploads", job + "_" + filename)
    with open(path_of(saved), "wb") as f:
        f.write(data)
    pages = len(re.findall(rb"/Type\s*/Page(?![a-zA-Z])", data)) if data.startswith(b"%PDF") else 0
    pages = max(pages, 1)
    add("jobs", {"id": job, "channel": "oye", "printer": fields["upload_printer_id"], "user": fields.get("upload_user_id", ""),
                 "io_data": fields.get("io_data", ""), "file": saved, "pages": pages, "time": now()})
    return {"code": 0, "msg": "SUCCESS", "file_pages": str(pages), "print_job_uuid": job}


def partner_register(b):
    """Print-shop partner: id alone gives the shop; with openid it binds that WeChat user to it."""
    shop = one("shops", id=b.get("id"))
    if shop is None:
        return {"error_code": 1, "msg": "打印店不存在"}
    if not b.get("openid"):
        return {"error_code": 0, "data": {k: shop[k] for k in ("name", "address", "person", "phone")}}
    if any(w["openid"] == b["openid"] for w in shop["wxUsers"]):
        return {"error_code": 1, "msg": "该微信已绑定此打印店"}
    shop["wxUsers"].append({"openid": b["openid"], "nickname": b.get("nickname", ""), "time": now()})
    return {"error_code": 0, "msg": "绑定成功"}


def school_notice(host):
    """A mini-program backend told that the site's Json/school.json changed keeps a copy of it."""
    try:
        with open(os.path.join(ARGS.site, "Json", "school.json"), encoding="utf-8-sig") as f:
            text = f.read()
        json.loads(text)
    except (OSError, ValueError, TypeError) as e:
        return 500, {"state": False, "msg": "school.json: %s" % e}
    with open(path_of("school-%s.json" % host), "w", encoding="utf-8") as f:
        f.write(text)
    add("notices", {"host": host, "time": now(), "bytes": len(text.encode())})
    return 200, {"state": True, "msg": "学校信息已同步"}


def send_sms(b):
    if not re.fullmatch(r"1\d{10}", str(b.get("PhoneNumbers", ""))):
        return {"Code": "isv.MOBILE_NUMBER_ILLEGAL", "Message": "bad phone number", "RequestId": uuid.uuid4().hex}
    row = add("sms", {"phone": b["PhoneNumbers"], "sign": b.get("SignName", ""), "template": b.get("TemplateCode", ""),
                      "param": b.get("TemplateParam", ""), "time": now()})
    with open(path_of("sms.log"), "a", encoding="utf-8") as f:
        f.write(json.dumps(row, ensure_ascii=False) + "\n")
    return {"Code": "OK", "Message": "OK", "BizId": str(row["id"]), "RequestId": uuid.uuid4().hex}


def avatar(path):
    """A WeChat avatar (host wx-avatar.example): a 132 x 132 PNG in a colour taken from the path."""
    n, colour = 132, hashlib.md5(path.encode("utf-8")).digest()[:3]
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", n, n, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress((b"\x00" + colour * n) * n)) + chunk(b"IEND", b""))


def route(method, host, path, q, ctype, raw):
    """Answers one request: (status, JSON-able object, str or PNG bytes)."""
    try:
        b = json.loads(raw.decode("utf-8")) if raw.strip() else {}
        b = b if isinstance(b, dict) else {}
    except ValueError:  # OauthController posts "id=..&openid=.." under a JSON content type
        b = {k: v[0] for k, v in parse_qs(raw.decode("utf-8", "replace")).items()} if "multipart" not in ctype else {}
    m = re.fullmatch(r"/api/(?:unifieduser|unifiedcoupon)/(\w+)", path)
    if m:
        return 200, legacy(m.group(1), b) or {"state": False, "msg": "unknown"}
    m = re.fullmatch(r"/platform-framework/api/coupon/(\w+)", path)
    if m:
        return 200, coupon_api(m.group(1), b) or {"errno": 1, "errmsg": "unknown"}
    m = re.fullmatch(r"/platform-framework/api/(Si003[567]/\w+)", path)
    if m:
        return 200, card_api(m.group(1), q, b) or {"code": 1, "msg": "unknown"}
    if path == "/wx/wxGetOrder":
        orders = [o for o in find("pcOrders", openId=q.get("openId")) if not o.get("paid")]
        return 200, {"code": 0, "data": orders[-1]["orderNo"]} if orders else {"code": 1, "msg": "没有待支付订单"}
    if path == "/api/user/register":
        return 200, partner_register(b)
    m = re.fullmatch(r"/Api/GetShopRechangerQrCode/(\d+)", path)
    if m:
        return 200, "http://print-api.example/Recharge/%s" % m.group(1) if one("shops", id=m.group(1)) else ""
    if path == "/Notify/GetSchoolJson":
        return school_notice(host)
    if path.endswith("/uploadFile.php") and method == "POST":
        return 200, oye_upload(ctype, raw)
    m = re.fullmatch(r"/printer-platform/(\w+)", path)
    if m:
        return printer_api(m.group(1), q, b)
    if path == "/SendSms":
        return 200, send_sms(b)
    if host == "wx-avatar.example":
        return 200, avatar(path)
    return 404, {"code": 404, "msg": "no stand-in for %s %s%s" % (method, host, path)}


def admin(method, path, raw):
    parts = path.strip("/").split("/")[1:]
    if method == "GET" and parts[:1] == ["state"]:
        return 200, STATE[parts[1]] if len(parts) > 1 and parts[1] in STATE else STATE
    if method == "POST" and parts[:1] == ["add"] and len(parts) == 2 and parts[1] in TABLES:
        rows = json.loads(raw.decode("utf-8") or "{}")
        return 200, [add(parts[1], r) for r in rows] if isinstance(rows, list) else add(parts[1], rows)
    if method == "POST" and parts == ["reset"]:
        STATE.clear()
        STATE.update(first_state())
        return 200, STATE
    return 404, {"msg": "unknown admin path"}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    timeout = 300
    tunnel = None

    def do_CONNECT(self):
        self.send_response(200, "Connection Established")
        self.end_headers()
        self.wfile.flush()
        conn = CONTEXT.wrap_socket(self.connection, server_side=True)
        self.tunnel = self.path.rsplit(":", 1)[0]
        self.connection, self.rfile, self.wfile = conn, conn.makefile("rb"), conn.makefile("wb")
        self.close_connection = False

    def answer(self):
        url = urlsplit(self.path)
        host = self.tunnel or url.hostname or (self.headers.get("Host") or "").rsplit(":", 1)[0]
        length = self.headers.get("Content-Length")
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            raw = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                raw += self.rfile.read(size)
                self.rfile.readline()
                if size == 0:
                    break
        else:
            raw = self.rfile.read(int(length)) if length else b""
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        with LOCK:
            try:
                if url.path.startswith("/_standin/") and not self.tunnel and not url.hostname:
                    status, out = admin(self.command, url.path, raw)
                else:
                    status, out = route(self.command, host, url.path, q, self.headers.get("Content-Type", ""), raw)
                save()
            except Exception as e:  # a stand-in answers 500 like a broken server would
                status, out = 500, {"msg": "%s: %s" % (type(e).__name__, e)}
        data = out if isinstance(out, bytes) else (out if isinstance(out, str) else json.dumps(out, ensure_ascii=False)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "image/png" if isinstance(out, bytes) else "text/plain; charset=utf-8" if isinstance(out, str) else "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = do_PUT = answer

    def finish(self):
        super().finish()
        if self.tunnel:
            self.connection.close()

    def log_message(self, fmt, *args):
        with open(path_of("requests.log"), "a", encoding="utf-8") as f:
            f.write("%s %s %s\n" % (now(), self.tunnel or "-", fmt % args))


if __name__ == "__main__":
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description="SharePint's stand-in for its outside servers")
    ap.add_argument("--port", type=int, default=int(os.environ.get("STANDIN_PORT", 18900)))
    ap.add_argument("--state", default=os.path.join(here, "..", "..", "src", "App_Data", "standin"))
    ap.add_argument("--site", default=os.path.join(here, "..", "..", "src"))
    ap.add_argument("--cert")
    ap.add_argument("--key")
    ARGS = ap.parse_args()
    load()
    CONTEXT = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    if ARGS.cert:
        CONTEXT.load_cert_chain(ARGS.cert, ARGS.key)
    server = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler)
    server.daemon_threads = True
    print("stand-in server on 127.0.0.1:%d, state in %s" % (ARGS.port, os.path.abspath(ARGS.state)), flush=True)
    server.serve_forever()

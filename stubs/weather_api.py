# Stand-in for the OpenWeatherMap daily-forecast API of WeekWeatherInfo.ashx, reached as the site's
# http_proxy: answers GET http://api.openweathermap.org/data/2.5/forecast/daily?q=<city>&cnt=N with
# an N-day forecast computed from the city and the date; any other target gets 502.
# Each request URL is logged to $STUB_LOG_DIR/weather.log.
import hashlib, json, os, random, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

LOG = os.path.join(os.environ["STUB_LOG_DIR"], "weather.log")
KINDS = [(800, "Clear", "sky is clear", "01d"), (801, "Clouds", "few clouds", "02d"),
         (803, "Clouds", "broken clouds", "04d"), (500, "Rain", "light rain", "10d"),
         (502, "Rain", "heavy intensity rain", "10d"), (211, "Thunderstorm", "thunderstorm", "11d")]


def rng(*parts):
    return random.Random(hashlib.sha256("|".join(map(str, parts)).encode("utf-8")).digest())


def forecast(city, cnt):
    r = rng(city)
    base = r.uniform(5, 28)  # the city's mean temperature
    today = int(time.time()) // 86400 * 86400
    days = []
    for i in range(cnt):
        dt = today + i * 86400 + 43200
        d = rng(city, time.strftime("%Y-%m-%d", time.gmtime(dt)))
        t_min = round(base + d.uniform(-6, 2), 2)
        t_max = round(t_min + d.uniform(3, 10), 2)
        kind = d.choice(KINDS)
        days.append({"dt": dt, "temp": {"day": round(t_max - 1, 2), "min": t_min, "max": t_max,
                                        "night": round(t_min + 1, 2), "eve": round((t_min + t_max) / 2, 2),
                                        "morn": round(t_min + 0.5, 2)},
                     "pressure": round(d.uniform(995, 1030), 2), "humidity": d.randint(40, 98),
                     "weather": [dict(zip(("id", "main", "description", "icon"), kind))],
                     "speed": round(d.uniform(0.5, 12), 2), "deg": d.randint(0, 359), "clouds": d.randint(0, 100)})
    return {"city": {"id": r.randint(1000000, 9999999), "name": city,
                     "coord": {"lon": round(r.uniform(-180, 180), 4), "lat": round(r.uniform(-60, 70), 4)},
                     "country": "", "population": 0},
            "cod": "200", "message": 0, "cnt": cnt, "list": days}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(LOG, "a", encoding="utf-8") as f:
            f.write(self.path + "\n")
        url = urlsplit(self.path)
        if url.hostname != "api.openweathermap.org" or url.path != "/data/2.5/forecast/daily":
            self.send_error(502, "stand-in serves only api.openweathermap.org/data/2.5/forecast/daily")
            return
        q = parse_qs(url.query)
        body = json.dumps(forecast(q.get("q", [""])[0], int(q.get("cnt", ["7"])[-1]))).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(os.environ["WEATHER_PROXY_PORT"])), Handler).serve_forever()

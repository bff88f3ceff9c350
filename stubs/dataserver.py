# Stand-in for the data server (DataUpdater.baseAddress) and the FIFA news feed (WCStrings.FeedUrl).
# Used as an HTTP proxy: GET http://HOST/PATH answers with the file www/HOST/PATH beside this script, 404 otherwise.
# Usage: python3 stubs/dataserver.py PORT [DELAY]   then run the program with http_proxy=http://127.0.0.1:PORT
# DELAY (seconds, default 0) slows every answer, so the progress messages and Cancelar can be watched.
import os
import sys
import time
import urllib.parse
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")
DELAY = float(sys.argv[2]) if len(sys.argv) > 2 else 0


class Handler(SimpleHTTPRequestHandler):
    def translate_path(self, path):
        url = urllib.parse.urlsplit(path)
        return super().translate_path("/" + url.netloc + url.path)

    def send_head(self):
        time.sleep(DELAY)
        if not os.path.isfile(self.translate_path(self.path)):
            self.send_error(404)
            return None
        return super().send_head()


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), partial(Handler, directory=ROOT)).serve_forever()

"""Stand-in for the Belsania update server, which can't be had here.

Zips the sample files under stubs/files/ into update.zip at start and serves it
on http://127.0.0.1:8080/update.zip with python3's built-in http.server."""
import functools, http.server, os, shutil, tempfile

here = os.path.dirname(os.path.abspath(__file__))
root = tempfile.mkdtemp()
shutil.make_archive(os.path.join(root, "update"), "zip", os.path.join(here, "files"))
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=root)
print("Serving http://127.0.0.1:8080/update.zip", flush=True)
http.server.ThreadingHTTPServer(("127.0.0.1", 8080), handler).serve_forever()

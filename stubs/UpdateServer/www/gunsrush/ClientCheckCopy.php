{"result":"ok","svnbin":{"url":"http://svnbin.example/r120"}}

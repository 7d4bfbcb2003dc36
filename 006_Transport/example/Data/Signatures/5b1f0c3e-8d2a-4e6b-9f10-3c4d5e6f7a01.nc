<table style="font-family:Calibri,sans-serif;font-size:10pt"><tr><td><b>{displayName}</b><br/>{ad:title}<br/><a href="mailto:{ad:mail}">{ad:mail}</a></td><td>{ad:thumbnailPhoto}</td></tr></table>

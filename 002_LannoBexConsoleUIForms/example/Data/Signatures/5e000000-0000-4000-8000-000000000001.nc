<p>--<br>{displayName}<br>{mail}<br>LannoBex Bilişim Hizmetleri</p>

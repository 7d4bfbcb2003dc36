<p style="font-size:8pt;color:#808080">This message is confidential and meant only for its recipients.</p>

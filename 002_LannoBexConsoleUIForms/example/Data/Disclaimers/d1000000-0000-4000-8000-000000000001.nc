<p style="color:gray">This e-mail is confidential and meant only for its recipients.</p>

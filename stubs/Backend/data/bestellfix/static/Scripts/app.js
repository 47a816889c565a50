// Stand-in for the manufacturer's servers' Bestellfix static file, not the real web app.
document.addEventListener("DOMContentLoaded", function () { document.body.textContent = "Bestellfix: keine Web-App im Stand-in."; });

<html>
<head><title>Your ticket</title></head>
<body>
<p>Ticket received.</p>
</body>
</html>

<html>
<head><title>Manual entry</title></head>
<body>
<form><input name="barcode"></form>
</body>
</html>

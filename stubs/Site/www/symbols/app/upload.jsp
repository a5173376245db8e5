<html>
<head><title>Upload</title></head>
<body>
<form><input type="file" name="photo" accept="image/*"></form>
</body>
</html>

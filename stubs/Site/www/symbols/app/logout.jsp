<html>
<head><title>Logout</title></head>
<body>
<p>You are logged out. <a href="login.jsp#logout">Continue</a></p>
</body>
</html>

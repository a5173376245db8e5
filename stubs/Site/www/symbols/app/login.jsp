<html>
<head><title>Login</title></head>
<body>
<form><input name="username"> <input name="password" type="password"></form>
<p><a href="index.html?userToken=token-1">Log in</a> (the login redirect carries the user's token)</p>
</body>
</html>

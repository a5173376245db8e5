<html>
<head>
<title>Coupons</title>
<script>
window.badges = { "coupons": 3 };
</script>
</head>
<body>
<p>You have 3 coupons. <a href="coupons.jsp#capture">Save them to your pictures</a></p>
</body>
</html>

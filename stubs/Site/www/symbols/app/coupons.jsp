<html>
<head>
<title>Coupons</title>
<script>
window.badges = { "coupons": 3 };
</script>
</head>
<body>
<p><img src="http://www.maker.example/symbols/mobile/images/coupons.png"> (an image whose host does not resolve here)</p>
<p>You have 3 coupons. <a href="coupons.jsp#capture">Save them to your pictures</a></p>
</body>
</html>

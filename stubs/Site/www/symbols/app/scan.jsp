<html>
<head>
<title>Scan</title>
<script>
window.configProperties = {
    PROMOTION_ID: 7,
    BARCODE_FORMATS: ["MWB_CODE_MASK_128", "MWB_CODE_MASK_QR"],
    BARCODE_LENGTH: 12,
    SCANNER_ANDROID_KEY: "",
    SCANNER_IOS_KEY: "",
    SCANNER_TIMEOUT: 3000
};
</script>
</head>
<body>
<p><a href="scan.jsp#scanner">Scan your ticket</a></p>
<p><a href="manual.jsp">Enter the code by hand</a></p>
</body>
</html>

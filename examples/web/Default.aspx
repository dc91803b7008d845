<%@ Page Language="C#" %>
<html>
<head><title>VelveTia web example</title></head>
<body>
  <p>Served at <%= VelveTia.FrameWork.Web.ServerHelper.GetUrl() %> for <%= VelveTia.FrameWork.Web.ServerHelper.GetClientIP() %>.</p>
  <p><img src="ValidCode.axd" alt="valid code" /></p>
</body>
</html>

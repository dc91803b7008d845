<%@ Application Language="C#" %>
<script runat="server">
    // 站点启动时初始化日志组件（配置在web.config的VelveTia.Logging节）
    void Application_Start(object sender, EventArgs e)
    {
        VelveTia.Logging.LoggerGlobal.GlobalInit();
    }
</script>

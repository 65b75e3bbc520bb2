<%@ Page Language="C#" Inherits="StaticResource._Default" %>
<!DOCTYPE html>
<html>
<head><title>StaticResource</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>

<%@ Page Language="C#" Inherits="StaticResource.testPage.test" %>
<!DOCTYPE html>
<html>
<head><title>test</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>

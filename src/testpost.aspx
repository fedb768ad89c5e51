<%@ Page Language="C#" AutoEventWireup="true" Inherits="Bralera.Web.WebAPI.testpost" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>testpost</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
        </div>
    </form>
</body>
</html>

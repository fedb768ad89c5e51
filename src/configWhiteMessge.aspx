<%@ Page Language="C#" AutoEventWireup="true" Inherits="Bralera.Web.WebAPI.ConfigWhiteMessge" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>短信白名单设置</title>
</head>
<body>
    <form id="ff" runat="server">
        <div>
            <asp:TextBox ID="MessageWhiteSheet" runat="server" TextMode="MultiLine" Rows="10" Columns="80"></asp:TextBox>
        </div>
        <div>
            <asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" />
        </div>
    </form>
</body>
</html>

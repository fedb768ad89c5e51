<%@ Page Language="C#" AutoEventWireup="true" Async="true" Inherits="Bralera.Web.WebAPI.TestNet" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>TestNet</title>
</head>
<body>
    <form method="post">
        <div>
        </div>
    </form>
</body>
</html>

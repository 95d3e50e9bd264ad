<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form id="Form1" runat="server">
  <w:Grid id="pickGrid" runat="server" Title="Records">
    <w:GridColumn runat="server" Bind="PrimaryKey" DisplayName="Key" />
    <w:GridColumn runat="server" Bind="Name" DisplayName="Name" />
  </w:Grid>
</form>
</body>
</html>
